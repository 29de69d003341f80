using UnityEngine;

public class RewardManager : MonoBehaviour
{
    [SerializeField] private InventoryReward inventoryRewardPrefab;
    [SerializeField] private Transform inventoryRewardContent;

    /// <summary>
    /// Each call creates a new entry under the content parent, so adding the same reward twice
    /// gives two entries.
    /// </summary>
    public InventoryReward AddReward(Reward reward)
    {
        var newReward = Instantiate(inventoryRewardPrefab, inventoryRewardContent);
        newReward.SetData(reward);
        return newReward;
    }
}
