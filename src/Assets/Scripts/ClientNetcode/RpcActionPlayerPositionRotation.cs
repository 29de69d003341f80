/*
 * Player transform snapshot with quantized position and velocity, yaw and pitches as shorts, a
 * grounded flag, the server tick and lastProcessedInputTick; its Type value is
 * AbsolutePlayerTransform.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionPlayerPositionRotation : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public Utilities.QuantizedVector3 position;
        [Key(2)] public short rotationYaw;
        [Key(3)] public long serverTick;
        [Key(4)] public long lastProcessedInputTick;
        [Key(5)] public Utilities.QuantizedVector3 velocity;
        [Key(6)] public bool isGrounded;
        [Key(7)] public short rotationPitch;
        [Key(8)] public short aimPitch;
        [IgnoreMember] public RpcAction Type => RpcAction.AbsolutePlayerTransform;
    }
}
