/*
 * Keeps the bounty entries a player holds. While at least one entry of the matching task type is
 * held, it adds spirit collected, players killed and damage taken to running totals. Every physics
 * step, FixedUpdate asks each held entry to refresh its remaining time. Entries arrive through
 * AddBounty and are removed by task type.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerBountyTracker : MonoBehaviour
{
    [SerializeField] private PlayerController owner;
    [SerializeField] private List<InventoryBounty> inventoryBounties = new List<InventoryBounty>();

    [SerializeField] private int spiritCollected;
    [SerializeField] private int killPlayerCount;
    [SerializeField] private float takeDamageRecord;
    
    public void Initialize(PlayerController player)
    {
        owner = player;
    }

    private void FixedUpdate()
    {
        if (inventoryBounties.Count > 0)
        {
            foreach (var bounty in inventoryBounties)
            {
                bounty.SetTimeRemaining();
            }
        }
    }

    public void AddBounty(InventoryBounty inventoryBounty)
    {
        inventoryBounties.Add(inventoryBounty);
    }

    public void RemoveBounty(Bounty bounty)
    {
        // Matches by task type only. With two entries of the same type, the first one found is
        // removed and its object destroyed; with no match, the list is left unchanged.
        var inventoryBounty = inventoryBounties.Find(x => x.GetBounty().bountyType.Equals(bounty.bountyType));
        if (inventoryBounty != null)
        {
            inventoryBounties.Remove(inventoryBounty);
            Destroy(inventoryBounty.gameObject);
        }
    }

    /// <summary>
    /// The totals only grow while a bounty of that type is held, so gains made without one are
    /// never counted, and nothing in this class resets them.
    /// </summary>
    public void TrackAddSpirit(int spirit)
    {
        if (inventoryBounties.Count > 0)
        {
            var result = inventoryBounties.Find(x =>
                x.GetBounty().bountyType.Equals(BountyTaskType.CollectSpirit));
            if (result != null)
            {
                spiritCollected += spirit;
            }
        }
    }

    public void TrackKilledPlayers(int killedPlayer)
    {
        if (inventoryBounties.Count > 0)
        {
            var result = inventoryBounties.Find(x =>
                x.GetBounty().bountyType.Equals(BountyTaskType.KillPlayers));
            if (result != null)
            {
                killPlayerCount += killedPlayer;
            }
        }
    }

    public void TrackTakeDamage(float damage)
    {
        if (inventoryBounties.Count > 0)
        {
            var result = inventoryBounties.Find(x =>
                x.GetBounty().bountyType.Equals(BountyTaskType.TakeDamage));
            if (result != null)
            {
                takeDamageRecord += damage;
            }
        }
    }
}
