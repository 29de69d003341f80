/*
 * Sword attack message with the sender, the weapon type and a comboStep byte, so the step can only
 * range from 0 to 255.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionSword : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public WeaponType weaponType;
        [Key(2)] public byte comboStep;
        [IgnoreMember] public RpcAction Type => RpcAction.Sword;
    }
}
