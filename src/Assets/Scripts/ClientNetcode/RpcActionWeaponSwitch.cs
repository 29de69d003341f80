/*
 * Weapon switch message; currentWeapon is an int, not a WeaponType like in the other weapon
 * messages.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionWeaponSwitch : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public int currentWeapon;
        [IgnoreMember] public RpcAction Type => RpcAction.WeaponSwitch;
    }
}
