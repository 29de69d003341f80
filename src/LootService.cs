using System.Collections.Generic;
using UnityEngine;

public static class LootService
{
    /// <summary>
    /// Returns a random LootItem from the list based on weight.
    /// Higher weight = higher chance.
    /// </summary>
    public static LootItem GetRandomLoot(List<LootItem> lootItems)
    {
        // An empty or missing list gives null, and callers may add that null to their results.
        if (lootItems == null || lootItems.Count == 0)
            return null;

        // 1. Calculate total weight
        float totalWeight = 0f;
        foreach (var item in lootItems)
            totalWeight += item.weight;

        // 2. If all weights are zero, nothing can drop
        if (totalWeight <= 0f)
            return null;

        // 3. Pick a random roll between 0 and totalWeight
        float roll = Random.value * totalWeight;

        // 4. Check which item this roll falls into
        foreach (var item in lootItems)
        {
            // Each item covers a range as wide as its weight. Example: weights 1, 3 with roll 2.5
            // skip the first (2.5 - 1 = 1.5) and pick the second.
            if (roll < item.weight)
            {
                return item;
            }

            roll -= item.weight;
        }

        // 5. Fallback safety net (floating point precision)
        return lootItems[lootItems.Count - 1];
    }

    /// <summary>
    /// The upper bound of the integer Random.Range is exclusive, so this returns 3, 4 or 5.
    /// </summary>
    public static int GetRandomLootCount()
    {
        return Random.Range(3, 6);
    }

    public static List<LootItem> GetLootDrop(LootTableSO table, bool allowDuplicates = true)
    {
        var items = table.Items;
        var result = new List<LootItem>();

        int total = GetRandomLootCount();

        if (allowDuplicates)
        {
            for (int i = 0; i < total; i++)
            {
                result.Add(GetRandomLoot(items));
            }
        }
        else
        {
            // Without duplicates, picks come from a copy so the table stays unchanged and the
            // count is capped at the number of items.
            List<LootItem> pool = new List<LootItem>(items);

            if (total > pool.Count)
                total = pool.Count;

            for (int i = 0; i < total; i++)
            {
                LootItem picked = GetRandomLoot(pool);
                result.Add(picked);
                // If every remaining weight is zero, picked is null, Remove does nothing and null
                // values are added to the result.
                pool.Remove(picked);
            }
        }

        return result;
    }
}
