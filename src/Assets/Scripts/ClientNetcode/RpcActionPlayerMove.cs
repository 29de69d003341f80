/*
 * Movement input message with the vertical and horizontal axes, a rotation, a sprint flag, aim
 * pitch and yaw, and a tick.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionPlayerMove : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public float vertical;
        [Key(2)] public float horizontal;
        [Key(3)] public Utilities.SerializableQuaternion rotation;
        [Key(4)] public bool sprint;
        [Key(5)] public float aimPitch;
        /// <summary>
        /// The tick sits at Key 6, between aimPitch and aimYaw; MessagePack places it by that Key
        /// number, not by the order of declaration.
        /// </summary>
        [Key(6)] public long tick;
        [Key(7)] public float aimYaw;
        [IgnoreMember] public RpcAction Type => RpcAction.PlayerMove;
    }
}
