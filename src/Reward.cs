using System;
using Assets.Scripts.ClientNetcode;

/// <summary>
/// Reward data copied field by field from another reward or from an add or remove RPC.
/// </summary>
[Serializable]
public class Reward
{
    public RewardType rewardType;
    public float rewardValue;
    public long rewardDurationTick;

    public Reward(Reward reward)
    {
        this.rewardType = reward.rewardType;
        this.rewardValue = reward.rewardValue;
        this.rewardDurationTick = reward.rewardDurationTick;
    }

    public Reward(RpcActionRewardAdd reward)
    {
        this.rewardType = reward.rewardType;
        this.rewardValue = reward.rewardValue;
        this.rewardDurationTick = reward.rewardDurationTick;
    }

    public Reward(RpcActionRewardRemove reward)
    {
        this.rewardType = reward.rewardType;
        this.rewardValue = reward.rewardValue;
        this.rewardDurationTick = reward.rewardDurationTick;
    }
}
