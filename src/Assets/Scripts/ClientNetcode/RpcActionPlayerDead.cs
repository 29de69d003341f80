/*
 * Player death message that carries the clientId and a duration stored as a long.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionPlayerDead : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public long duration;
        [IgnoreMember] public RpcAction Type => RpcAction.PlayerDead;
    }
}
