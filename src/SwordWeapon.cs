/*
 * Melee sword: releasing the light attack activates the hitbox, restarts the slash effect after
 * vfxDelay and sends a sword action to GameManager, while the heavy and shield hooks do nothing.
 * The hitbox gets its owner in Start. The effect runs in two chained coroutines held in
 * vfxCoroutine, so a new swing cancels whichever stage is pending.
 */
using Assets.Scripts.ClientNetcode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwordWeapon : WeaponBase
{
    #region References
    [SerializeField] MeleeHitbox hitbox;
    [SerializeField] float vfxDelay;
    [SerializeField] ParticleSystem vfx;
    Coroutine vfxCoroutine;
    #endregion



    void Start()
    {
        hitbox.SetData(owner);
    }

    IEnumerator StartVFX()
    {
        yield return new WaitForSeconds(vfxDelay);
        vfx.gameObject.SetActive(true);
        vfx.Play();
        vfxCoroutine = StartCoroutine(StopVFX());
    }

    IEnumerator StopVFX()
    {
        yield return new WaitForSeconds(vfx.main.duration);
        vfx.gameObject.SetActive(false);
        vfx.Stop();
    }
    #region Attack
    public override void HeavyAttackDown()
    {
    }

    public override void HeavyAttackHold()
    {
    }

    public override void HeavyAttackUp()
    {
    }

    public override void LightAttackDown()
    {
    }

    public override void LightAttackHold()
    {

    }

    public override void LightAttackUp()
    {
        hitbox.Activate();
        // Without a particle system, the strike and the message still go out.
        if (vfx != null)
        {
            if ((vfxCoroutine != null))
                StopCoroutine(vfxCoroutine);
            vfxCoroutine = StartCoroutine(StartVFX());
        }

            GameManager.Instance.SwordSent(new RpcActionSword()
            {
                clientId = (byte)owner.GetPlayerInfo().clientId,
                weaponType = this.weaponType
            });
    }
    public override void ShieldUp()
    {}

    public override void ShieldDown()
    {}
    #endregion
    #region Functions
    /// <summary>
    /// Drives the combo animation by writing comboStep to the ComboStep integer of the animator
    /// inherited from the base class.
    /// </summary>
    public void  Attack(byte comboStep)
    {
        animator.SetInteger("ComboStep", comboStep);
    }
    #endregion
}
