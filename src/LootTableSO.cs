using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The loot that can drop, each item with its weight, value range and prefab.
/// </summary>
[CreateAssetMenu(menuName = "Game/Loot Table")]
public class LootTableSO : ScriptableObject
{
    public List<LootItem> Items = new List<LootItem>();
}
