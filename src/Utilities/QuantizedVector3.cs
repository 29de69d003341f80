using MessagePack;
using UnityEngine;

namespace Utilities
{
    /// <summary>
    /// A Vector3 in hundredths, as the server sends positions and velocities.
    /// </summary>
    [MessagePackObject]
    public struct QuantizedVector3
    {
        [Key(0)] public short x;
        [Key(1)] public short y;
        [Key(2)] public short z;

        public Vector3 ToVector3() => new Vector3(x / 100f, y / 100f, z / 100f);
    }
}
