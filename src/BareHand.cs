/*
 * Bare-hand weapon whose attack and shield hooks all do nothing, so holding it produces no attack,
 * projectile, hitbox or network message from this class.
 */
using UnityEngine;

public class BareHand : WeaponBase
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

    public override void ShieldDown()
    { }

    public override void ShieldUp()
    { }

    #endregion
}
