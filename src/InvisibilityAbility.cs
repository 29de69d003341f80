/*
 * Hides the owner for data.valueA seconds. The primary release sends an invisibility message to
 * GameManager, and Execute runs a coroutine on the owner's MonoBehaviour that disables each cached
 * renderer, waits, then re-enables them.
 */
using Assets.Scripts.ClientNetcode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

public class InvisibilityAbility : Ability
{
    private Renderer[] rends;
    private bool invisible;

    public InvisibilityAbility(AbilityData d, PlayerController owner, int ind) : base(d, owner, ind)
    {
        // Cached once, including inactive renderers; ones added later are never toggled.
        rends = owner.GetComponentsInChildren<Renderer>(true);
    }

    public void Execute()
    {
        float duration = data.valueA;
        if (ownerMono != null) ownerMono.StartCoroutine(DoInvis(duration));
    }

    public override void PrimaryAbilityDown()
    {
    }

    public override void PrimaryAbilityHold()
    {
    }

    public override void PrimaryAbilityUp()
    {
        GameManager.Instance.InvisibleAbilitySent(new RpcActionInvisibleAbility()
        {
            clientId = (byte)owner.GetPlayerInfo().clientId,
            ability = (byte)ind
        });
    }

    public override void SecondryAbilityDown()
    {
    }

    public override void SecondryAbilityHold()
    {
    }

    public override void SecondryAbilityUp()
    {
    }

    private IEnumerator DoInvis(float duration)
    {
        // A second Execute while hidden does nothing, so the timer is not extended.
        if (invisible) yield break;
        invisible = true;
        // Renderers destroyed since caching are skipped.
        foreach (var r in rends) if (r) r.enabled = false;
        yield return new WaitForSeconds(duration);
        foreach (var r in rends) if (r) r.enabled = true;
        invisible = false;
    }
}
