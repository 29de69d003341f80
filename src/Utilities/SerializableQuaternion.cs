using MessagePack;
using UnityEngine;

namespace Utilities
{
    /// <summary>
    /// A Quaternion as it goes over the wire, w first.
    /// </summary>
    [MessagePackObject]
    public struct SerializableQuaternion
    {
        [Key(0)] public float w;
        [Key(1)] public float x;
        [Key(2)] public float y;
        [Key(3)] public float z;

        public SerializableQuaternion(Quaternion q)
        {
            w = q.w;
            x = q.x;
            y = q.y;
            z = q.z;
        }

        public Quaternion ToQuaternion() => new Quaternion(x, y, z, w);
    }
}
