/*
 * Dagger attack message that holds only the sender's clientId and the weapon type.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionDagger : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public WeaponType weaponType;
        [IgnoreMember] public RpcAction Type => RpcAction.Dagger;
    }
}
