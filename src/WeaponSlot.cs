/*
 * Serializable slot describing one weapon: its shop data (name, type, icon, cost, purchased and
 * equipped flags), its damage and the WeaponBase components that carry out its input. Initialize
 * must run first, since it stores the owner the shield methods read and passes owner and animator
 * to every component. Light attack input goes to the first component and heavy attack input to the
 * second, each skipped when the list is too short. Shield input goes to all components, but only
 * for the local player. DamageReward raises damage for a while and DamageRewardExpired restores
 * it.
 */
using System;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

[Serializable]
public class WeaponSlot
{
    public string weaponName;
    public WeaponType weaponType;
    [SerializeField] Texture icon;
    [SerializeField] float damage;
    [SerializeField] int cost;
    [SerializeField] bool isEquipped;
    [SerializeField] bool isPurchased;
    [SerializeField] List<WeaponBase> weaponComponents = new();
    
    [Header("Reward Variables")]
    [SerializeField] float damageBeforeReward;

    PlayerController owner;
    Animator animator;
    
    public virtual void Initialize(PlayerController owner, Animator animator)
    {
        this.owner = owner;
        this.animator = animator;
        foreach (var component in weaponComponents)
        {
            component.Initialize(owner, animator);
        }
    }

    /// <summary>
    /// Forwards the active flag to every component in list order.
    /// </summary>
    public void SetActive(bool active, PlayerController playerController)
    {
        foreach (var component in weaponComponents)
        {
            component.SetActive(active);
        }
    }
    #region Attack
    public void LightAttackDown()
    {
        if (weaponComponents.Count > 0)
        {
            weaponComponents[0].LightAttackDown();
        }
    }

    public void LightAttackHold()
    {
        if (weaponComponents.Count > 0)
        {
            weaponComponents[0].LightAttackHold();
        }
    }

    public void LightAttackUp()
    {
        if (weaponComponents.Count > 0)
        {
            weaponComponents[0].LightAttackUp();
        }
    }

    /// <summary>
    /// Heavy attacks need at least two components, so a one-component slot ignores heavy input.
    /// </summary>
    public void HeavyAttackDown()
    {
        if (weaponComponents.Count > 1)
        {
            weaponComponents[1].HeavyAttackDown();
        }
    }

    public void HeavyAttackHold()
    {
        if (weaponComponents.Count > 1)
        {
            weaponComponents[1].HeavyAttackHold();
        }
    }

    public void HeavyAttackUp()
    {
        if (weaponComponents.Count > 1)
        {
            weaponComponents[1].HeavyAttackUp();
        }
    }
    public void ShieldUp()
    {
        // Other players' slots ignore shield input.
        if (owner.GetPlayerType() == PlayerType.OurPlayer)
        {
            foreach (var wc in weaponComponents)
            {
                wc.ShieldUp();
            }
        }
    }

    public void ShieldDown()
    {
        if (owner.GetPlayerType() == PlayerType.OurPlayer)
        {
            foreach (var wc in weaponComponents)
            {
                wc.ShieldDown();
            }
        }
    }
    #endregion

    #region Functions
    #region GETTER && SETTER
    public List<WeaponBase> GetWeaponComponents() => weaponComponents;
    public string WeaponName() => weaponName;
    public float Damage() => damage;

    public void Purchased() => isPurchased = true;
    public void Removed() => isPurchased = false;
    public bool IsPurchased() => isPurchased;

    public void Equiped() => isEquipped = true;
    public void UpEquiped() => isEquipped = false;
    public bool IsEquiped() => isEquipped;

    public Texture GetIcon() => icon;
    public int GetCost() => cost;

    public void SetDamage(float value) => damage = value;
    public void SetCost(int value) => cost = value;

    #endregion
    /// <summary>
    /// Stores the current damage, then adds the percentage: damage 40 with 25 gives 40 + 10 = 50,
    /// and expiry restores 40. A second reward before expiry stores the boosted value, so 40 → 50 →
    /// 62.5 expires back to 50.
    /// </summary>
    public void DamageReward(float damagePercent)
    {
        damageBeforeReward = damage;
        damage += (damage * damagePercent) / 100f;
    }

    public void DamageRewardExpired()
    {
        damage = damageBeforeReward;
    }
    #endregion
}
