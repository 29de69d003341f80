/*
 * Drives the character's Animator. Update writes the movement floats each frame, and the public
 * Trigger methods fire action-layer triggers with optional logging. OnAnimatorIK pins the hands to
 * the transforms passed in through SetHandTargets. References are cached in Awake and again in
 * OnValidate, so editor changes refresh them.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorDriver : MonoBehaviour
{
    private Animator animator;
    private PlayerController playerController;
    private IJump jump;
    private WeaponManager weaponManager;

    // IK targets assigned from equipped weapon sockets
    [Header("IK Targets (set by WeaponManager when equipping)")]
    public Transform rightHandTarget;
    public Transform leftHandTarget;
    /// <summary>
    /// Scales both hand IK weights; SetHandTargets clamps it into 0..1.
    /// </summary>
    [Range(0f, 1f)] public float ikWeight = 1f;
    /// <summary>
    /// Multiplies ikWeight while the Animator's Aiming bool is true, so 1 × 0.5 gives half-strength
    /// hand IK when aiming.
    /// </summary>
    [Range(0f, 1f)] public float aimIkWeight = 1f;

    [Header("Debug")]
    public bool debugTriggers = true;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        CacheComponents();
    }

    /// <summary>
    /// Runs in the editor when inspector values change, possibly before Awake, so it fetches the
    /// Animator itself only if one exists.
    /// </summary>
    private void OnValidate()
    {
        if (animator == null) 
            if(TryGetComponent<Animator>(out Animator a))
                animator = a;

        CacheComponents();
    }

    /// <summary>
    /// PlayerController and IJump are looked up on this object only, WeaponManager also in
    /// children; each stays null if not found.
    /// </summary>
    private void CacheComponents()
    {
        playerController = GetComponent<PlayerController>();
        jump = GetComponent<IJump>();
        weaponManager = GetComponentInChildren<WeaponManager>();
    }

    private void Update()
    {
        if (!animator) return;

        // ----- Movement -----
        Vector2 move = Vector2.zero;

        // MoveX and MoveY must match float parameter names in the Animator controller exactly.
        animator.SetFloat("MoveX", move.x);
        animator.SetFloat("MoveY", move.y);

        if (jump != null)
        {
            _ = jump.IsGrounded;
        }
    }

    // ---- Triggers the full-body action layer expects ----
    public void TriggerFire()
    {
        // A trigger stays set until a transition consumes it; the log shows game time to two
        // decimals.
        if (debugTriggers) Debug.Log($"[AnimatorDriver] TriggerFire at {Time.time:F2}");
        animator.SetTrigger("Fire");        // Action layer: Weapon Fire Pose
    }

    public void TriggerJump()
    {
        if (debugTriggers) Debug.Log($"[AnimatorDriver] TriggerJump at {Time.time:F2}");
        animator.SetTrigger("Jump");        // Action layer: Jump clip
    }

    public void TriggerAltFire()
    {
        if (debugTriggers) Debug.Log($"[AnimatorDriver] TriggerAltFire at {Time.time:F2}");
        animator.SetTrigger("AltFire");     // Action layer: Weapon Layout
    }

    public void TriggerReload()
    {
        if (debugTriggers) Debug.Log($"[AnimatorDriver] TriggerReload at {Time.time:F2}");
        animator.SetTrigger("Reload");      // Action layer: Reload clip
    }

    // ---- IK control (assign targets from equipped weapon) ----
    public void SetHandTargets(Transform rightHand, Transform leftHand, float weight = 1f)
    {
        rightHandTarget = rightHand;
        leftHandTarget = leftHand;
        // Out-of-range weights are clamped, so 1.5 becomes 1 and -0.2 becomes 0.
        ikWeight = Mathf.Clamp01(weight);
    }

    /// <summary>
    /// Unity calls this for each layer that has IK Pass enabled. Goal weights are written on every
    /// call, so the else branches set zero to release a hand whose target is null or whose weight
    /// is zero.
    /// </summary>
    private void OnAnimatorIK(int layerIndex)
    {
        if (!animator) return;

        float w = ikWeight;
        // Requires a bool parameter named Aiming in the controller.
        if (animator.GetBool("Aiming")) w *= aimIkWeight;

        // Right hand (primary grip)
        if (rightHandTarget != null && w > 0f)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, w);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, w);
            animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandTarget.position);
            animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandTarget.rotation);
        }
        else
        {
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0f);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
        }

        // Left hand (support/forend)
        if (leftHandTarget != null && w > 0f)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, w);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, w);
            animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandTarget.position);
            animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandTarget.rotation);
        }
        else
        {
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0f);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
        }
    }
}
