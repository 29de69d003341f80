/*
 * Reward grant for one client, with a RewardType, a float value and a duration in ticks; the map
 * order messages also nest it.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionRewardAdd : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public RewardType rewardType;
        [Key(2)] public float rewardValue;
        [Key(3)] public long rewardDurationTick;
        [IgnoreMember] public RpcAction Type => RpcAction.RewardAdd;
    }
}
