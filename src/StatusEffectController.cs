/*
 * Applies server-sent stun, freeze and impact effects by switching off a player's movement and
 * attack through PlayerController until the effect ends. ApplyStatus shows floating text and a UI
 * message, then starts either a timed coroutine or a knockback coroutine that moves the
 * CharacterController with decaying velocity. RemoveStatusEffect is where every effect ends: it
 * stops all of this component's coroutines, clears the flags and re-enables control unless the
 * player is dead. As a result, the end of one effect also cuts short any other running effect.
 * Initialize, called from PlayerController.Init, must run before any effect arrives.
 */
using System.Collections;
using Assets.Scripts.ClientNetcode;
using UnityEngine;

public class StatusEffectController : MonoBehaviour, IStatusAffectable
{
    [SerializeField] PlayerController playerController;
    [SerializeField] CharacterController characterController;
    [SerializeField] GameObject floatingText;

    /// <summary>
    /// These flags stop a second stun or freeze from stacking: the new coroutine exits at once, and
    /// the first timer decides when control returns.
    /// </summary>
    bool stunned;
    bool frozen;

    Vector3 impactVelocity;
    /// <summary>
    /// Lerp rate per second; at 60 frames per second the factor is about 0.17, so knockback speed
    /// drops by roughly a sixth each frame.
    /// </summary>
    float impactDrag = 10f;

    public void Initialize(PlayerController player, CharacterController cc)
    {
        playerController = player;
        characterController = cc;
    }

    public void ApplyStatus(RpcActionStatusEffect effect)
    {
        // Effects arriving for a dead player are dropped, and types without a case are ignored.
        if (playerController.IsDead()) return;

        switch (effect.effectType)
        {
            case StatusEffectType.Stun:
                ShowFloatingText(StatusEffectType.Stun, effect.duration, effect.clientId);
                StartCoroutine(Stun(effect.duration));
                break;

            case StatusEffectType.Freeze:
                ShowFloatingText(StatusEffectType.Freeze, effect.duration, effect.clientId);
                StartCoroutine(Freeze(effect.duration));
                break;

            case StatusEffectType.Impact:
                ShowFloatingText(StatusEffectType.Impact, effect.duration, effect.clientId);
                Impact(effect.hitDir.ToVector3(), effect.impactForce);
                break;
        }
    }

    public void RemoveStatusEffect()
    {
        StopAllCoroutines();

        stunned = false;
        frozen = false;
        impactVelocity = Vector3.zero;

        if (playerController.IsDead())
        {
            playerController.SetCanMove(false);
            playerController.SetCanAttack(false);
        }
        else
        {
            playerController.SetCanMove(true);
            playerController.SetCanAttack(true);
        }

        Debug.Log("Status Effects Cleared.");
    }

    private void ShowFloatingText(StatusEffectType statusEffectType, float duration, byte clientId)
    {
        // The text is parented to this object so it follows the player.
        FloatingText floatingText = Instantiate(this.floatingText, this.transform.position, Quaternion.identity, this.transform).GetComponent<FloatingText>();
        floatingText.Initialize(statusEffectType.ToString());
        
        GameManager.Instance.GetUIController().ShowStatusEffectText(statusEffectType.ToString(), duration, clientId);
    }

    IEnumerator Stun(float time)
    {
        if (stunned) yield break;
        stunned = true;

        playerController.SetCanMove(false);
        playerController.SetCanAttack(false);

        yield return new WaitForSeconds(time);
        RemoveStatusEffect();
    }

    IEnumerator Freeze(float time)
    {
        if (frozen) yield break;
        frozen = true;

        playerController.SetCanMove(false);
        playerController.SetCanAttack(false);

        yield return new WaitForSeconds(time);

        RemoveStatusEffect();
    }

    void Impact(Vector3 dir, float force)
    {
        // Unity cannot start a coroutine on an inactive GameObject, so knockback is skipped for a
        // deactivated player.
        if (gameObject.activeSelf)
        {
            StartCoroutine(ImpactRoutine(dir, force));
        }
    }

    IEnumerator ImpactRoutine(Vector3 dir, float force)
    {
        // A force of 10 gives a starting speed of 10 units per second along the hit direction,
        // whatever the direction's length.
        impactVelocity = dir.normalized * force;

        playerController.SetCanMove(false);
        playerController.SetCanAttack(false);

        // The loop ends once speed falls to 0.2 or below, and the remaining velocity is then
        // dropped.
        while (impactVelocity.magnitude > 0.2f)
        {
            if (playerController.IsDead())
            {
                // RemoveStatusEffect stops this coroutine too and leaves control disabled because
                // the player is dead.
                RemoveStatusEffect();
                yield break;
            }
            impactVelocity = Vector3.Lerp(impactVelocity, Vector3.zero, impactDrag * Time.deltaTime);
            characterController.Move(impactVelocity * Time.deltaTime);
            yield return null;
        }

        impactVelocity = Vector3.zero;
        RemoveStatusEffect();
    }
}
