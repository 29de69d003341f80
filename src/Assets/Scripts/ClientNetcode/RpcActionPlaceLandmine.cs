/*
 * Landmine placement message with the placer's clientId, a byte id for the mine, the weapon type,
 * a direction, a position and a rotation; direction takes Key 3 and position Key 4, so position
 * comes after direction in the serialized order.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionPlaceLandmine : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public byte landMineClientId;
        [Key(2)] public WeaponType weaponType;
        [Key(3)] public Utilities.SerializableVector3 direction;
        [Key(4)] public Utilities.SerializableVector3 position;
        [Key(5)] public Utilities.SerializableQuaternion rotation;
        [IgnoreMember] public RpcAction Type => RpcAction.PlaceLandmine;
    }
}
