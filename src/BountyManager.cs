/*
 * Creates a bounty entry from the prefab under the content transform, fills it with the given
 * data, and returns it.
 */
using UnityEngine;

public class BountyManager : MonoBehaviour
{
    [SerializeField] private InventoryBounty inventoryBountyPrefab;
    [SerializeField] private Transform inventoryBountyContent;

    public InventoryBounty AddBounty(Bounty bounty)
    {
        var newBounty = Instantiate(inventoryBountyPrefab, inventoryBountyContent);
        newBounty.SetData(bounty);
        return newBounty;
    }
}
