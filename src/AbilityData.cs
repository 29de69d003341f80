using UnityEngine;

/// <summary>
/// Editable settings asset shared by every ability that references it.
/// </summary>
[CreateAssetMenu(menuName = "Game/AbilityData")]
public class AbilityData : ScriptableObject
{
    [Header("Identity")]
    public string abilityId;             // "chain", "root", "bomb", etc.
    public string displayName;           // UI (optional)
    public AbilityType abilityType;
    public Texture icon;                 // UI (optional)

    [Header("Core")]
    public int cost;
    public bool supportsAlternate;
    /// <summary>
    /// Abilities that spawn log and return when this is null.
    /// </summary>
    public GameObject prefab;            // optional
    public float valueB = 0.0f;

    [Header("Chakram Chain Settings")]
    public bool  enableChain;
    public float  cooldown = 3f;

    [Header("Generic Values")]
    public float valueA = 1f;            // generic numeric bucket (radius, duration, etc.)
    public int maxChains = 3;
    public float chainRadius = 6f;
}
