/*
 * Serializable loot table entry: a pick weight, a value range and a prefab.
 */
using System;

[Serializable]
public class LootItem
{
    public string id;
    public string displayName;
    public float weight;
    public int minValue;
    public int maxValue;
    public Loot prefab;
}
