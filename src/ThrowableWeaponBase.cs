/*
 * Adds a throw point and requires subclasses to implement Throw, whose flag selects a heavy throw.
 */
using UnityEngine;

public abstract class ThrowableWeaponBase : WeaponBase
{
    public Transform throwPoint;
    protected abstract void Throw(bool isHeavy);
}
