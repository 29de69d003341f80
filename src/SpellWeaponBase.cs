/*
 * Adds a cast trigger name. Subclasses must implement CastSpell, while CastChargedSpell does
 * nothing unless overridden.
 */
using UnityEngine;

public abstract class SpellWeaponBase : WeaponBase
{
    public string castTrigger = "Cast";
    protected abstract void CastSpell();
    protected virtual void CastChargedSpell(){}
}
