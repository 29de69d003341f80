using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Game/Loadout Data")]
public class LoadoutData : ScriptableObject
{
    public string loadoutName;

    // List of weapons this loadout can equip
    public List<WeaponData> weapons = new List<WeaponData>();

    // Optional flat perks array
    public PerkData[] perks;
}

[System.Serializable]
public class PerkData
{
    public string perkName;
    public string description;
    /// <summary>
    /// Both multipliers default to 1, the neutral value for a multiplier.
    /// </summary>
    public float sprintSpeedMultiplier = 1f;
    public float reloadTimeMultiplier = 1f;
}
