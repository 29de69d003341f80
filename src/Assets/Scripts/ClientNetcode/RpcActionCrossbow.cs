/*
 * Crossbow shot message with the sender, weapon type, position and direction; the integer Keys fix
 * each field's slot in the serialized array.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionCrossbow : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public WeaponType weaponType;
        [Key(2)] public Utilities.SerializableVector3 position;
        [Key(3)] public Utilities.SerializableVector3 direction;
        [IgnoreMember] public RpcAction Type => RpcAction.Crossbow;
    }
}
