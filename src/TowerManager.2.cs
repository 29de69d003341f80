/*
 * Declares shared enumerations for towers, parkour moves, weapons, teams, player ownership,
 * rewards, bounties, spawn areas, health changes and status effects. Only WeaponType and Team fix
 * their numbers; the others count from zero in declaration order, so inserting a member shifts
 * every later value.
 */
using Assets.Scripts.ClientNetcode;
using UnityEngine;

public enum TowerType
{
    /// <summary>
    /// Empty is value 0, so a default TowerType means no tower.
    /// </summary>
    Empty,
    Cheif,
    General,
    Soldier,
    Shop,
    House,
    Turret
}

public enum ParkourActionType
{
    None,
    StepUp,
    JumpUp,
    ClimbUp,
    VaultFence,
}

public enum WeaponCategory
{
    Melee,
    Ranged,
    Throw,
    Heavy,
    Utility
}

public enum WeaponType
{
    None = 0,
    Dagger = 1,
    DualDaggers = 2,
    Sword = 3,
    GreatSword = 4,
    Crossbow = 5,
    Chakram = 6,
    Polearm = 7,
    Spell = 8,
    Disc = 9,
    Landmine = 10,
    Shield = 11,
}

/// <summary>
/// No member is 0, so a default Team value matches neither TeamA nor TeamB.
/// </summary>
public enum Team
{
    TeamA = 1,
    TeamB = 2,
}

public enum PlayerType
{
    OurPlayer,
    OtherPlayer
}

#region SpawnReward

public enum RewardType
{
    Health,
    Speed,
    Damage,
    Shield
}

#endregion

#region SpawnBounty

public enum BountyTaskType
{
    CollectSpirit,
    KillPlayers,
    TakeDamage
}

#endregion

#region SpawnHighlight

public enum SpawnAreaType
{
    Circle,
    Rectangle
}

public enum HealthType
{
    None,
    Damage,
    Heal
}

#endregion

#region SpawnIndicator and SpawnLoot

/// <summary>
/// None is value 0, so an unset StatusEffectType means no effect.
/// </summary>
public enum StatusEffectType
{
    None,
    Stun,
    Freeze,
    Impact
}

#endregion
