/*
 * Game over request; unlike most messages here, its clientId is an int rather than a byte.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionRequestGameOver : IRpcAction
    {
        [Key(0)] public int clientId;
        [IgnoreMember] public RpcAction Type => RpcAction.RequestGameOver;
    }
}
