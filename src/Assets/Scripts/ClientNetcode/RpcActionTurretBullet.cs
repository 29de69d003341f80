/*
 * Turret bullet message that pairs the bullet's byte id with its turret's id, plus a direction, a
 * position and a rotation; here direction comes before position.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionTurretBullet : IRpcAction
    {
        [Key(0)] public byte bulletClientId;
        [Key(1)] public byte turretClientId;
        [Key(2)] public Utilities.SerializableVector3 direction;
        [Key(3)] public Utilities.SerializableVector3 position;
        [Key(4)] public Utilities.SerializableQuaternion rotation;
        [IgnoreMember] public RpcAction Type => RpcAction.TurretBullet;
    }
}
