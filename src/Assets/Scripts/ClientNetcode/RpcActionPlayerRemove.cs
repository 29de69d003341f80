/*
 * Player removal message whose single byte field, looserPlayer, is serialized at Key 0.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionPlayerRemove : IRpcAction
    {
        [Key(0)] public byte looserPlayer;
        [IgnoreMember] public RpcAction Type => RpcAction.PlayerRemove;
    }
}
