/*
 * Health update for one player, with a float health value and its HealthType, at Keys 1 and 2.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionPlayerHealth : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public float health;
        [Key(2)] public HealthType healthType;
        [IgnoreMember] public RpcAction Type => RpcAction.PlayerHealth;
    }
}
