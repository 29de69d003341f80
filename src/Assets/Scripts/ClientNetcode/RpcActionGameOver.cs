/*
 * End-of-match message whose single serialized field, looserTeam, is a Team value.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionGameOver : IRpcAction
    {
        [Key(0)] public Team looserTeam;
        [IgnoreMember] public RpcAction Type => RpcAction.GameOver;
    }
}
