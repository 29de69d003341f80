/*
 * Adds a muzzle, fire rate and aiming state to WeaponBase. Tick counts the cooldown down by dt.
 * StartAim and StopAim set the isAiming flag and, when an animator exists, its aim bool.
 */
using UnityEngine;

public abstract class RangedWeaponBase : WeaponBase
{
    public Transform muzzle;

    public float fireRate = 1f;
    public string fireTrigger = "Fire";
    public string aimBool = "IsAiming";

    public bool isAiming;
    float cooldown;

    protected abstract void FireProjectile();

    public override void Tick(float dt)
    {
        cooldown -= dt;
        // Clamps at zero, so 0.3 with dt 0.5 becomes -0.2, then 0.
        if (cooldown < 0f)
        {
            cooldown = 0f;
        }
    }

    public override void StartAim()
    {
        if (animator)
        {
            animator.SetBool(aimBool, true);
        }
        isAiming = true;
    }

    public override void StopAim()
    {
        if (animator)
        {
            animator.SetBool(aimBool, false);
        }
        isAiming = false;
    }
}
