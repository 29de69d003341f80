/*
 * Turret aim update that carries the turret's byte id and its new rotation as a serializable
 * quaternion.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionTurretRotation : IRpcAction
    {
        [Key(0)] public byte turretClientId;
        [Key(1)] public Utilities.SerializableQuaternion rotation;
        [IgnoreMember] public RpcAction Type => RpcAction.TurretRotation;
    }
}
