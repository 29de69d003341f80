/*
 * Holds a bounty task's type, target value, duration and reward. Each constructor copies them from
 * another bounty or from an add or remove message, passing the source's reward to a new Reward. A
 * 30-second task, for example, stores 300000000 ticks.
 */
using System;
using Assets.Scripts.ClientNetcode;
using UnityEngine;

[Serializable]
public class Bounty
{
    public BountyTaskType bountyType;
    public int bountyTaskValue;
    public long bountyTaskDurationTick; // 10000000 tick = 1 second
    public Reward reward;

    public Bounty(Bounty bounty)
    {
        this.bountyType = bounty.bountyType;
        this.bountyTaskValue = bounty.bountyTaskValue;
        this.bountyTaskDurationTick = bounty.bountyTaskDurationTick;
        this.reward = new Reward(bounty.reward);
    }

    public Bounty(RpcActionBountyAdd bounty)
    {
        this.bountyType = bounty.bountyType;
        this.bountyTaskValue = bounty.bountyTaskValue;
        this.bountyTaskDurationTick = bounty.bountyTaskDurationTick;
        this.reward = new Reward(bounty.reward);
    }

    public Bounty(RpcActionBountyRemove bounty)
    {
        this.bountyType = bounty.bountyType;
        this.bountyTaskValue = bounty.bountyTaskValue;  
        this.bountyTaskDurationTick = bounty.bountyTaskDurationTick;
        this.reward = new Reward(bounty.reward);
    }
}
