using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.ClientNetcode;
using UnityEngine;

/// <summary>
/// Plays the parkour actions the server sends. Each action type has its ParkourActionSO, and the
/// animator state of the same name as the type.
/// </summary>
public class ParkourController : MonoBehaviour
{
    [SerializeField] private List<ParkourActionSO> parkourActions = new List<ParkourActionSO>();

    private PlayerController playerController;
    private Animator animator;
    private CharacterController cc;

    public void Initialize(PlayerController player, Animator animator, CharacterController cc)
    {
        playerController = player;
        this.animator = animator;
        this.cc = cc;
    }

    public void PerformParkour(RpcActionParkourAction rpcAction)
    {
        ParkourActionSO action = parkourActions.Find(a => a.actionType == rpcAction.actionType);
        StartCoroutine(DoParkour(action, rpcAction.position.ToVector3()));
    }

    /// <summary>
    /// Movement is paused for the length of the animation, while the asset's body part is matched
    /// to the target plus offset; the player is left there at the end.
    /// </summary>
    IEnumerator DoParkour(ParkourActionSO action, Vector3 target)
    {
        Vector3 matchPosition = target + action.matchPositionOffset;
        playerController.SetCanMove(false);

        if (action.rotateToObstacle)
        {
            Vector3 direction = target - transform.position;
            direction.y = 0f;
            transform.rotation = Quaternion.LookRotation(direction);
        }

        animator.CrossFade(Animator.StringToHash(action.actionType.ToString()), 0.2f, 0, 0f);
        yield return null;

        float length = animator.GetNextAnimatorStateInfo(0).length;
        for (float timer = 0f; timer < length; timer += Time.deltaTime)
        {
            if (action.enableTargetMatching && !animator.isMatchingTarget)
            {
                animator.MatchTarget(matchPosition, transform.rotation, action.matchBodyPart, new MatchTargetWeightMask(Vector3.one, 0f), action.matchStartTime, action.matchTargetTime);
            }
            yield return null;
        }

        cc.enabled = false;
        transform.position = matchPosition;
        cc.enabled = true;
        playerController.SetCanMove(true);
    }
}
