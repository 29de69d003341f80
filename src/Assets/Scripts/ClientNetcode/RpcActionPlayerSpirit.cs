/*
 * Spirit update for one player, made of its clientId and an int spirit amount.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionPlayerSpirit : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public int spirit;
        [IgnoreMember] public RpcAction Type => RpcAction.PlayerSpirit;
    }
}
