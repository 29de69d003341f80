/*
 * Polearm weapon with inspector settings for two-handed use, extra reach and optional left and
 * right grip transforms, though every attack and shield hook here is empty.
 */
using UnityEngine;

public class PolearmWeapon : WeaponBase
{
    [Header("Polearm specifics")]
    public bool twoHanded = true;
    public float extraReach = 0.6f;

    [Header("IK Grips (optional)")]
    public Transform rightGrip;
    public Transform leftGrip;

    #region Attack
    public override void HeavyAttackDown()
    {}

    public override void HeavyAttackHold()
    {}

    public override void HeavyAttackUp()
    { }

    public override void LightAttackDown()
    {}

    public override void LightAttackHold()
    {}

    public override void LightAttackUp()
    {}
    public override void ShieldUp()
    { }

    public override void ShieldDown()
    { }
    #endregion
}
