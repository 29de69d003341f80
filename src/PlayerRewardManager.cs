using System.Collections.Generic;
using Assets.Scripts.ClientNetcode;
using UnityEngine;

/// <summary>
/// Holds the player's active reward entries, applies each one when it is added, undoes it when it
/// is removed and refreshes their timers. Only Damage rewards change the player.
/// </summary>
public class PlayerRewardManager : MonoBehaviour
{
    [SerializeField] private PlayerController owner;
    [SerializeField] private List<InventoryReward> inventoryRewards = new List<InventoryReward>();

    public void Initialize(PlayerController player)
    {
        owner = player;
    }

    /// <summary>
    /// Timers refresh at the fixed physics step, not once per rendered frame.
    /// </summary>
    private void FixedUpdate()
    {
        foreach (var reward in inventoryRewards)
        {
            reward.SetTimeRemaining();
        }
    }

    public void AddReward(InventoryReward inventoryReward)
    {
        inventoryRewards.Add(inventoryReward);

        Reward reward = inventoryReward.GetReward();
        if (reward.rewardType == RewardType.Damage)
        {
            owner.DamageReward(reward.rewardValue);
        }
    }

    /// <summary>
    /// Matches by reward type only, so with two rewards of one type only the first found is removed.
    /// The entry's GameObject is destroyed as well.
    /// </summary>
    public void RemoveReward(RpcActionRewardRemove rpcAction)
    {
        var inventoryReward = inventoryRewards.Find(x => x.GetReward().rewardType.Equals(rpcAction.rewardType));
        if (inventoryReward != null)
        {
            if (rpcAction.rewardType == RewardType.Damage)
            {
                owner.DamageRewardExpired();
            }

            inventoryRewards.Remove(inventoryReward);
            Destroy(inventoryReward.gameObject);
        }
    }
}
