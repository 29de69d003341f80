/*
 * Landmine removal message with the acting client, the landmine's own byte id and the weapon type
 * involved.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionDestroyLandmine : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public byte landMineClientId;
        [Key(2)] public WeaponType weaponType;
        [IgnoreMember] public RpcAction Type => RpcAction.DestroyLandmine;
    }
}
