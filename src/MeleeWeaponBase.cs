/*
 * An abstract melee weapon that holds light and heavy damage, cooldown and combo settings. Each
 * Tick resets the combo count once more than comboWindow seconds have passed since lastAttackTime;
 * with a window of 0.4, a Tick 0.5 s after an attack resets it.
 */
using UnityEngine;
using static UnityEngine.UI.Image;

public abstract class MeleeWeaponBase : WeaponBase
{
    [Header("Melee Stats")]
    public float lightDamage = 10f;
    public float heavyDamage = 30f;

    public float attackCooldown = 0.4f;
    public float comboWindow = 0.4f;
    public int maxCombo = 3;

    private bool canAttack = true;

    private float lastAttackTime;
    private int comboIndex;

    public override void Tick(float dt)
    {
        if (Time.time - lastAttackTime > comboWindow)
            comboIndex = 0;
    }

    public void OnAttackEnd()
    {
        
    }
}
