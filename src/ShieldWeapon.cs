/*
 * Shield weapon whose attack hooks and ShieldUp and ShieldDown overrides are all empty, so raising
 * or lowering it runs nothing here.
 */
using UnityEngine;

public class ShieldWeapon : WeaponBase
{
    public override void HeavyAttackDown()
    {}

    public override void HeavyAttackHold()
    {}

    public override void HeavyAttackUp()
    {}

    public override void LightAttackDown()
    {}

    public override void LightAttackHold()
    {
    }

    public override void LightAttackUp()
    {
    }

    public override void ShieldDown()
    { }

    public override void ShieldUp()
    { }
}
