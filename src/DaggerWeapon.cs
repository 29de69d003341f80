/*
 * Melee dagger whose light and heavy releases make the same strike. Each activates the hitbox,
 * replays the slash effect after vfxDelay and sends a dagger action with the player's client id to
 * GameManager. The hitbox is given its owner in Start, and the light release first re-activates
 * the weapon object.
 */
using System.Collections;
using Assets.Scripts.ClientNetcode;
using UnityEngine;

public class DaggerWeapon : WeaponBase
{
    #region References
    [SerializeField] MeleeHitbox hitbox;
    [SerializeField] float vfxDelay;
    [SerializeField] ParticleSystem vfx;
    Coroutine vfxCoroutine;
    #endregion

    #region Functions
    void Start()
    {
        hitbox.SetData(owner);
    }

    IEnumerator StartVFX()
    {
        yield return new WaitForSeconds(vfxDelay);
        vfx.gameObject.SetActive(true);
        vfx.Play();
        // vfxCoroutine is reassigned to the stop stage, so a new attack cancels whichever stage is
        // pending before it restarts the effect.
        vfxCoroutine = StartCoroutine(StopVFX());
    }

    IEnumerator StopVFX()
    {
        // Waits for the particle system's main duration, so the effect is hidden once one cycle
        // has had time to play.
        yield return new WaitForSeconds(vfx.main.duration);
        vfx.gameObject.SetActive(false);
        vfx.Stop();
    }
    #endregion

    #region Attack
    public override void HeavyAttackDown()
    {
    }

    public override void HeavyAttackHold()
    {
    }

    public override void HeavyAttackUp()
    {
        hitbox.Activate();
        // The effect is optional; with no particle system the strike and the network message still
        // happen.
        if(vfx!=null)
        {
            if(vfxCoroutine != null)
                StopCoroutine(vfxCoroutine);
            vfxCoroutine = StartCoroutine(StartVFX());
        }

            GameManager.Instance.DaggerSent(new RpcActionDagger()
            {
                clientId = (byte)owner.GetPlayerInfo().clientId,
                weaponType = this.weaponType
            });
    }

    public override void LightAttackDown()
    {}

    public override void LightAttackHold()
    {}

    public override void LightAttackUp()
    {
        if(!gameObject.activeSelf)
            gameObject.SetActive(true);
        Debug.Log("LightAttackUp: Dagger");
        hitbox.Activate();
        if (vfx != null)
        {
            if (vfxCoroutine != null)
                StopCoroutine(vfxCoroutine);
            vfxCoroutine = StartCoroutine(StartVFX());
        }
            GameManager.Instance.DaggerSent(new RpcActionDagger()
            {
                clientId = (byte)owner.GetPlayerInfo().clientId,
                weaponType = this.weaponType
            });
    }
    public override void ShieldUp()
    { }

    public override void ShieldDown()
    { }

    #endregion
}
