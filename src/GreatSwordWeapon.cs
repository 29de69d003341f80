/*
 * Great sword weapon in which every attack and shield hook is empty, so equipping it triggers
 * nothing from this class on input.
 */
using UnityEngine;

public class GreatSwordWeapon : WeaponBase
{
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
    {}

    public override void ShieldDown()
    {}

    #endregion
}
