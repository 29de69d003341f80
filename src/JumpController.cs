using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class JumpController : MonoBehaviour, IJump
{
    [Header("Gravity")]
    public float gravity = -24f;
    public float terminalVelocity = -50f;
    private PlayerController playerController;
    private CharacterController cc;

    [Header("Jump Settings")]
    public float jumpHeight = 1.6f;
    public float coyoteTime = 0.12f;
    public float jumpBufferTime = 0.14f;
    [Tooltip("How much extra gravity to apply when the player releases jump early (variable jump)")]
    public float variableJumpMultiplier = 0.5f;

    [Header("Ground Check")]
    public LayerMask groundLayer = ~0;
    public float groundCheckRadius = 0.2f;
    public float groundCheckOffset = 0.1f;
    [Tooltip("How long the ground-check must continuously detect ground before we consider the player grounded (prevents false immediate land).")]
    public float landConfirmTime = 0.06f;
    [Tooltip("Maximum distance below the bottom of the capsule to confirm ground proximity. Smaller = more strict.")]
    public float groundProximity = 0.15f;
    [Tooltip("Vertical velocity threshold at which we consider the player as 'falling' for animator")]
    public float fallingVelocityThreshold = -2f;

    [Header("Animator")]
    [Tooltip("Animator with bools: IsGrounded, IsJumping, IsFalling")]
    public Animator animator;

    // Readonly state
    public bool IsGrounded { get; private set; }
    [SerializeField]
    private bool isCanMove;

    // Internal
    private float verticalVelocity;
    private float coyoteTimer;
    private float jumpBufferTimer;
    private float groundTouchTimer;
    private bool rawSphereHit;
    private bool localIsJumping;
    private bool wasGrounded;

    public void Initialize(PlayerController player, CharacterController cc)
    {
        this.playerController = player;
        this.cc = cc;
    }
    private void Awake()
    {
        if (cc == null) cc = GetComponent<CharacterController>();
        if (animator == null) animator = GetComponentInChildren<Animator>();
    }

    public void Tick(bool jumpDown)
    {
        
    }
    private void Update()
    {
        JumpMethod();
    }
    void JumpMethod()
    {

        // While movement is disabled nothing updates, including gravity, timers and animator
        // flags.
        if (!isCanMove)
            return;
        // Compute ground check position once (use CharacterController center for robust ground test)
        if (cc == null) cc = GetComponent<CharacterController>();
        // The sphere centre sits groundCheckOffset above the capsule bottom; with an offset
        // smaller than groundCheckRadius the sphere reaches below the feet.
        Vector3 groundCheckPos = cc.bounds.center + Vector3.down * (cc.height / 2f - groundCheckOffset);

        // Perform a physical overlap sphere to see ground contact
        rawSphereHit = Physics.CheckSphere(groundCheckPos, groundCheckRadius, groundLayer, QueryTriggerInteraction.Ignore);

        // Use a separate confirmed flag for gameplay logic (jump allowed, coyote reset)
        if (rawSphereHit)
        {
            groundTouchTimer += Time.deltaTime;
            if (groundTouchTimer > landConfirmTime) groundTouchTimer = landConfirmTime; // clamp to avoid huge numbers
        }
        else
        {
            groundTouchTimer = 0f;
        }

        // Ground counts as confirmed only after landConfirmTime of unbroken contact; the clamp
        // above keeps the timer at that value, so one frame without contact resets it fully.
        bool rawGroundConfirmed = groundTouchTimer >= landConfirmTime;
        // Note: we do NOT call CharacterController.Move here â€” PlayerController performs the final Move.
        // While grounded the fall speed goes back to rest, so a fall starts from rest. Gravity is
        // applied once, below.
        if (IsGrounded && verticalVelocity < 0f) verticalVelocity = 0f;
        if (verticalVelocity < terminalVelocity) verticalVelocity = terminalVelocity;

        // Coyote timer uses the stricter confirmed grounded signal
        if (rawGroundConfirmed) coyoteTimer = coyoteTime;
        else coyoteTimer -= Time.deltaTime;

        // Jump buffer
        if (jumpBufferTimer > 0f) jumpBufferTimer -= Time.deltaTime;

        // Is there a real downward velocity? This prevents jumping when player is already falling/in air
        bool isReallyFalling = !IsGrounded && verticalVelocity < -0.01f;
        // Together with the falling test, a jump fires only while vertical speed is within ±0.01,
        // so a jump pressed while rising or descending is held in the buffer until it expires.
        bool isRiseingOrNearZero = verticalVelocity > 0.01f;
        // Execute jump when buffered and have coyote time
        if (jumpBufferTimer > 0f && coyoteTimer > 0f && !isReallyFalling && !isRiseingOrNearZero)
        {
            // Launch speed from v = sqrt(2·h·|g|); with h = 1.6 and g = -24 that is sqrt(76.8) ≈
            // 8.76. Gravity must stay negative or the root is NaN.
            verticalVelocity = Mathf.Sqrt(2f * jumpHeight * -gravity);
            jumpBufferTimer = 0f;
            coyoteTimer = 0f;
            // Reset pending raw/confirmed states so the controller doesn't immediately consider itself grounded
            rawSphereHit = false;
            groundTouchTimer = 0f;
            IsGrounded = false;
            localIsJumping = true;
            if (animator != null)
            {
                animator.SetBool("IsGrounded", false);
                animator.SetBool("IsJumping", true);
            }
        }


        

        // The one gravity step of the frame: 1.5 times gravity while rising with the default
        // multiplier, gravity while falling.
        if (verticalVelocity > 0f)
        {
            // apply extra downward acceleration while rising
            verticalVelocity += gravity * (1f + variableJumpMultiplier) * Time.deltaTime;
        }
        else
        {
            // normal gravity while falling
            verticalVelocity += gravity * Time.deltaTime;
        }

        if (verticalVelocity < terminalVelocity) verticalVelocity = terminalVelocity;

        // Update animator and IsGrounded property (final stable state)
        UpdateGroundedStateAndAnimator(rawGroundConfirmed);
    }

    private void UpdateGroundedStateAndAnimator(bool rawGroundConfirmed)
    {
        // Sphere cast with a slightly smaller radius so we don't include voxel edges
        bool staticGroundDetected = false;
        Vector3 center = cc.bounds.center;
        float radius = cc.radius * 0.9f; // smaller to avoid hitting adjacent voxel corners
        // Distance lets the shrunken sphere travel from the centre until its bottom is
        // groundProximity below the capsule bottom: half height minus radius, plus the margin.
        float castDistance = (cc.height * 0.5f) - radius + groundProximity;

        if (Physics.SphereCast(center, radius, Vector3.down, out RaycastHit hit, castDistance, groundLayer, QueryTriggerInteraction.Ignore))
        {
            staticGroundDetected = true;
        }

        // A stable ground state requires BOTH the raw ground-check to be confirmed for a short time
        // AND the physical sphere cast to detect supporting ground.
        bool stableGround = rawGroundConfirmed && staticGroundDetected && (verticalVelocity <= 0.05f);

        // Update public grounded state
        IsGrounded = stableGround;

        // If animator exists, update control flags
        if (animator != null)
        {
            // bool assignments happen when animator is present
            animator.SetBool("IsGrounded", stableGround);

            // Jumping flag true when local jump active or rising
            bool jumpingFlag = localIsJumping || (!stableGround && verticalVelocity > 0.01f);
            animator.SetBool("IsJumping", jumpingFlag);

            // Falling flag when below threshold and not grounded
            bool fallingFlag = !stableGround && (verticalVelocity < fallingVelocityThreshold || (verticalVelocity < -0.1f && !localIsJumping));
            animator.SetBool("IsFalling", fallingFlag);
        }

        // Clear local jump flag when we have confirmed ground and downward or zero velocity
        if (localIsJumping && rawGroundConfirmed && verticalVelocity <= 0.05f)
        {
            // The jump flag stays set for the whole arc until confirmed ground, which keeps
            // IsJumping on during the descent.
            localIsJumping = false;
            if (animator != null) animator.SetBool("IsJumping", false);
        }

        wasGrounded = IsGrounded;
    }

    // Public API
    public float GetVerticalVelocity()
    {
        return verticalVelocity;
    }
    public void Jump()
    {
        // Buffered also in the air, so a press just before landing or during coyote time is kept
        // for jumpBufferTime.
        jumpBufferTimer = jumpBufferTime;
    }
    
    public void CanMove(bool state)
    {
        isCanMove = state;
    }
    public void SetJumpHeight(float height)
    {
        jumpHeight = height;
    }

    // Debug gizmos
    private void OnDrawGizmosSelected()
    {
        if (cc == null) cc = GetComponent<CharacterController>();
        if (cc == null) return;

        Gizmos.color = Color.cyan;
        var center = cc.bounds.center;
        Gizmos.DrawWireSphere(center + Vector3.down * (cc.height / 2f - groundCheckOffset), groundCheckRadius);

        // Draw the ground proximity ray used by the cast (approx)
        Vector3 rayStart = center + Vector3.down * (cc.height / 2f - 0.05f);
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(rayStart, 0.02f);
        Gizmos.DrawLine(rayStart, rayStart + Vector3.down * groundProximity);
    }

}
