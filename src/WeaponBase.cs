/*
 * Holds the shared state and input contract for a weapon component: subclasses implement the
 * attack and shield handlers, while this base tracks equipped state, GameObject visibility and the
 * animator's weapon-type parameter. Initialize must run first to bind the owner and animator, and
 * OnEquip and OnUnequip then keep IsEquipped, the object's active flag and the parameter in step.
 */
using UnityEngine;

/// <summary>
/// Base class for all weapons (melee / ranged / spell).
/// </summary>
public abstract class WeaponBase : MonoBehaviour
{
    public string weaponName = "Weapon";
    [Header("Meta")]
    public PlayerController owner;
    public WeaponType weaponType;
    public bool startEquipped = false;

    [Header("Offhand")]
    [Tooltip("If true this weapon can be equipped in the off-hand (dual-wield)")]
    public bool allowOffhand = false;

    [Header("Animator (optional)")]
    public Animator animator;
    public const string kParam_WeaponType = "Weapon Type";
    /// <summary>
    /// Casts the enum to its underlying integer, which OnEquip writes to the animator; OnUnequip
    /// writes 0 instead.
    /// </summary>
    public int AnimatorWeaponIndex => (int)weaponType;

    [Header("Animation Timings")]
    [Tooltip("Time in seconds to wait for the Equip animation to finish before allowing attack.")]
    public float equipDuration = 0.5f;
    [Tooltip("Time in seconds to wait for the Unequip animation to finish before hiding the mesh.")]
    public float unequipDuration = 0.5f;

    public bool IsEquipped { get; private set; }

    // --- Input interface ---
    public abstract void LightAttackDown();
    public abstract void LightAttackHold();
    public abstract void LightAttackUp();
    public abstract void HeavyAttackDown();
    public abstract void HeavyAttackHold();
    public abstract void HeavyAttackUp();
    public abstract void ShieldUp();
    public abstract void ShieldDown();

    public virtual void Initialize(PlayerController owner, Animator animator)
    {
        this.owner = owner;
        this.animator = animator;
        // Sets visibility and IsEquipped from startEquipped but, unlike OnEquip, leaves the
        // animator parameter untouched.
        this.gameObject.SetActive(startEquipped);
        IsEquipped = startEquipped;
    }

    /// <summary>
    /// Changes only the GameObject's active flag; IsEquipped is not updated, so the two can
    /// disagree.
    /// </summary>
    public void SetActive(bool active) => this.gameObject.SetActive(active);

    public virtual void OnEquip()
    {
        IsEquipped = true;
        this.gameObject.SetActive(true);
        if (animator != null)
            animator.SetInteger(kParam_WeaponType, AnimatorWeaponIndex);
    }

    public virtual void OnUnequip()
    {
        IsEquipped = false;
        if (animator != null)
            animator.SetInteger(kParam_WeaponType, 0); // back to empty hand
        this.gameObject.SetActive(false);
    }

    public virtual void Tick(float dt) { }

    // Default aim hooks
    public virtual void StartAim() { }
    public virtual void StopAim() { }

    public bool IsOffhandable() => allowOffhand;
}
