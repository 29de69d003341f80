using MessagePack;
using UnityEngine;

namespace Utilities
{
    /// <summary>
    /// A Vector3 as it goes over the wire.
    /// </summary>
    [MessagePackObject]
    public struct SerializableVector3
    {
        [Key(0)] public float x;
        [Key(1)] public float y;
        [Key(2)] public float z;

        public SerializableVector3(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3 ToVector3() => new Vector3(x, y, z);
    }
}
