using MessagePack;
using Utilities;

/// <summary>
/// Holds the movement packet that the generated resolver formats.
/// </summary>
public class ServerRPCController
{
    [MessagePackObject]
    public struct MovementPacket
    {
        [Key(0)] public float vertical;
        [Key(1)] public float horizontal;
        [Key(2)] public SerializableQuaternion camRot;
        [Key(3)] public float speed;
        [Key(4)] public long tick;
    }
}
