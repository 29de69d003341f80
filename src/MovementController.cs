using UnityEngine;

/// <summary>
/// Moves the player with the CharacterController. The local player runs its input every physics
/// tick, records input and predicted state by tick and reconciles with the server's position;
/// remote players only take the server's transform.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class MovementController : MonoBehaviour, IMovement
{
    [Header("Speeds")]
    [SerializeField] private float walkSpeed = 5f;
    [SerializeField] private float strafeSpeed = 4f;
    [SerializeField] private float sprintSpeed = 8f;
    [SerializeField] private float acceleration = 10f;
    [SerializeField] private float deceleration = 10f;
    [Tooltip("Degrees per second")]
    [SerializeField] private float rotationSpeed = 720f;

    [Header("Reconciliation")]
    [Tooltip("Distance between the predicted and the server's position that is still accepted")]
    [SerializeField] private float reconcileTolerance = 0.1f;
    [SerializeField] private bool canMove = true;

    private const int BufferSize = 256;

    private PlayerController player;
    private Animator animator;
    private CharacterController cc;
    private JumpController jumpController;
    private Camera cam;

    private Vector3 velocity;
    private readonly RingBuffer<InputSnapshot> inputs = new RingBuffer<InputSnapshot>(BufferSize);
    private readonly RingBuffer<PredictedState> states = new RingBuffer<PredictedState>(BufferSize);

    public Vector3 Velocity => velocity;
    public bool IsMoving => velocity.magnitude > 0f;
    public bool IsAiming { get; private set; }

    public void Initialize(PlayerController player, Animator animator, CharacterController cc, JumpController jumpController, Camera cam = null)
    {
        this.player = player;
        this.animator = animator;
        this.cc = cc;
        this.jumpController = jumpController;
        this.cam = cam;
    }

    private void FixedUpdate()
    {
        if (player.GetPlayerType() != PlayerType.OurPlayer || !canMove) return;

        if (Application.platform == RuntimePlatform.Android)
        {
            Tick(new Vector2(AndroidInputSystem.Instance.Movement.Horizontal, AndroidInputSystem.Instance.Movement.Vertical), AndroidInputSystem.Instance.AndroidSprint.IsHold);
        }
        else
        {
            Tick(new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")), Input.GetKey(KeyCode.LeftShift));
        }
    }

    /// <summary>
    /// One local tick: turns toward the camera's yaw while moving or aiming, moves, records the
    /// input and the resulting state under the current tick and raises Observer.Movement.
    /// </summary>
    public void Tick(Vector2 move, bool sprint)
    {
        long tick = PingController.Instance.CurrentTick;
        Transform view = cam != null ? cam.transform : transform;
        InputSnapshot input = new InputSnapshot
        {
            tick = tick,
            moveX = move.x,
            moveY = move.y,
            sprint = sprint,
            aimYaw = view.eulerAngles.y,
            aimPitch = view.eulerAngles.x,
            isAiming = IsAiming
        };
        inputs.Set(tick, input);

        if (move.x != 0f || move.y != 0f || IsAiming)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(0f, input.aimYaw, 0f), rotationSpeed * Time.fixedDeltaTime);
        }

        // Applied while grounded too: the CharacterController stops it at the ground, and the player
        // settles there instead of hovering where the ground check first finds ground.
        float verticalVelocity = jumpController.GetVerticalVelocity();
        Simulate(input, verticalVelocity);
        states.Set(tick, new PredictedState { tick = tick, position = transform.position, rotation = transform.rotation, horizontalVelocity = velocity });

        Observer.Movement(move.y, move.x, transform.rotation, sprint, input.aimPitch, input.aimYaw);
    }

    /// <summary>
    /// Speeds up or slows down toward the walk, strafe (mostly sideways) or sprint speed in the
    /// direction of the input turned by its yaw, then moves by one tick.
    /// </summary>
    private void Simulate(InputSnapshot input, float verticalVelocity)
    {
        Vector3 direction = Quaternion.Euler(0f, input.aimYaw, 0f) * new Vector3(input.moveX, 0f, input.moveY);
        if (direction.magnitude > 1f) direction = direction.normalized;

        float speed = input.sprint ? sprintSpeed : Mathf.Abs(input.moveX) > Mathf.Abs(input.moveY) ? strafeSpeed : walkSpeed;
        Vector3 target = direction * speed;
        float rate = target.magnitude > velocity.magnitude ? acceleration : deceleration;
        velocity = Vector3.MoveTowards(velocity, target, rate * Time.fixedDeltaTime);

        cc.Move((velocity + Vector3.up * verticalVelocity) * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Server state. A remote player takes it as it is. The local player compares it with what it
    /// predicted for lastProcessedInputTick and, when that is missing or too far off, moves to the
    /// server's position and replays the inputs recorded since.
    /// </summary>
    public void PositionRotationSync(Vector3 position, Quaternion rotation, long serverTick, long lastProcessedInputTick, Vector3 serverVelocity, bool isGrounded, float aimPitch)
    {
        if (player.GetPlayerType() != PlayerType.OurPlayer)
        {
            SetPosition(position);
            transform.rotation = rotation;
            velocity = serverVelocity;
            return;
        }

        if (states.TryGet(lastProcessedInputTick, out PredictedState predicted) && (predicted.position - position).magnitude <= reconcileTolerance) return;

        SetPosition(position);
        velocity = new Vector3(serverVelocity.x, 0f, serverVelocity.z);

        long currentTick = PingController.Instance.CurrentTick;
        for (long tick = System.Math.Max(lastProcessedInputTick + 1, currentTick - BufferSize + 1); tick <= currentTick; tick++)
        {
            if (!inputs.TryGet(tick, out InputSnapshot input)) continue;
            Simulate(input, 0f);
            states.Set(tick, new PredictedState { tick = tick, position = transform.position, rotation = transform.rotation, horizontalVelocity = velocity });
        }
    }

    private void SetPosition(Vector3 position)
    {
        cc.enabled = false;
        transform.position = position;
        cc.enabled = true;
    }

    public void CanMove(bool state)
    {
        canMove = state;
    }

    public void SetAiming(bool state)
    {
        IsAiming = state;
        animator.SetBool("Aiming", state);
    }

    public void SetWalkSpeed(float speed)
    {
        walkSpeed = speed;
    }

    public void SetStrafeSpeed(float speed)
    {
        strafeSpeed = speed;
    }

    public void SetSprintSpeed(float speed)
    {
        sprintSpeed = speed;
    }

    public void SetAcceleration(float value)
    {
        acceleration = value;
    }

    public void SetDeceleration(float value)
    {
        deceleration = value;
    }

    public void SetRotationSpeed(float speed)
    {
        rotationSpeed = speed;
    }
}
