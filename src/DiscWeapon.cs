/*
 * Disc weapon that exposes a prefab, a throw force and a return flag in the inspector, while every
 * attack and shield hook is empty and uses none of them.
 */
using UnityEngine;

public class DiscWeapon : WeaponBase
{
    public GameObject discPrefab;
    public float throwForce = 30f;
    public bool returnToPlayer = true;

    public override void HeavyAttackDown()
    {}

    public override void HeavyAttackHold()
    {}

    public override void HeavyAttackUp()
    {}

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

}
