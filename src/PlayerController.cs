/*
 * Defines tick-stamped input and predicted-state records, a fixed-size ring buffer that files them
 * by tick, and the per-player MonoBehaviour that ties the sub-controllers together.
 * PlayerController is set up through SetPlayerType. For the local player, SetPlayerType first
 * points the Cinemachine camera at CamPivot, and then Init finds each sub-controller, hands it a
 * reference back to this object and creates a minimap icon. Each frame, Update moves the icon for
 * every live player. For the local player only, it also turns AndroidInputSystem rotation into
 * camera orbit and sends jump down, hold and up messages through GameManager. Observer movement
 * events go to the server as RpcActionPlayerMove, and server data comes back through
 * CharacterDetailSync, SetHealth, Dead and Respawn.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.ClientNetcode;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// One player's input for one tick: movement axes, sprint, aim angles and an aiming flag; the tick
/// property lets RingBuffer tell which tick a slot holds.
/// </summary>
public struct InputSnapshot : ITickStamped
{
 public long tick { get; set; }
    public float moveX;
    public float moveY;
    public bool sprint;
    public float aimYaw;
    public float aimPitch;
    public bool isAiming;
}

/// <summary>
/// Locally simulated transform and horizontal velocity for one tick, stored in RingBuffer by the
/// same tick key.
/// </summary>
public struct PredictedState : ITickStamped
{
    public long tick { get; set; }
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 horizontalVelocity;
}


/// <summary>
/// Fixed array indexed by tick modulo capacity, so each write overwrites the entry stored capacity
/// ticks earlier; with capacity 64, ticks 5 and 69 share slot 5.
/// </summary>
public class RingBuffer<T> where T : struct, ITickStamped
{
    private readonly T[] buffer;
    private readonly int capacity;

    public RingBuffer(int capacity)
    {
        this.capacity = capacity;
        buffer = new T[capacity];
    }

    /// <summary>
    /// The stored value should carry the same tick as the key, because TryGet only accepts a slot
    /// whose own tick equals the requested one.
    /// </summary>
    public void Set(long tick, T value)
    {
        int idx = (int)(tick % capacity);
        buffer[idx] = value;
    }

    // IMPORTANT: Return validity, don't throw
    public bool TryGet(long tick, out T value)
    {
        int idx = (int)(tick % capacity);
        value = buffer[idx];
        // A slot may still hold an older tick that maps to the same index; with capacity 64, after
        // Set(69, v) a call to TryGet(5) reads tick 69 and returns false.
        return value.tick == tick; // Check if the slot actually contains this tick
    }

    /// <summary>
    /// Copies slots for fromTick through toTick inclusive, in order, until output is full, and
    /// returns how many were written. From 10 to 14 with an output of length 3 gives ticks 10, 11
    /// and 12 and returns 3; fromTick greater than toTick returns 0. Unlike TryGet, it does no tick
    /// check, so callers must compare each entry's tick themselves.
    /// </summary>
    public int GetRange(long fromTick, long toTick, T[] output)
    {
        int count = 0;
        for (long t = fromTick; t <= toTick; t++)
        {
            if (count >= output.Length) break;
            int idx = (int)(t % capacity);
            output[count++] = buffer[idx];
        }
        return count;
    }
}

/// <summary>
/// Owns the per-player sub-controllers and wires them together in Init. The same class serves the
/// local player (OurPlayer), who sends input and drives the camera, and remote players
/// (OtherPlayer), who are only shown.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerController : MonoBehaviour
{
    [SerializeField] private TowerType towerType;
    /// <summary>
    /// Index 0 holds the main tower, because AddMainPlayerTower swaps its tower to the front.
    /// </summary>
    [SerializeField] private List<Tower> towers = new();

    [SerializeField] private PlayerType playerType;
    [SerializeField] private Team playerTeam;
    [SerializeField] private PlayerInfo playerInfo;
    /// <summary>
    /// Clamped to zero by SetHealth; the local health bar shows it as a fraction of 100.
    /// </summary>
    [SerializeField] private float health;
    [SerializeField] private int spirit;
    [SerializeField] private bool isDead;
    [SerializeField] private VfxDestroyWithDelay destroyVfxPrefab;

    [Header("UI")]
    [SerializeField] private RectTransform mapIconPrefab;
    [SerializeField] private RectTransform mapIcon;
    [SerializeField] private Color myPlayerColor;
    [SerializeField] private Color teamColor;

    [Header("Reward Variables")]
    [SerializeField] private float healthBeforeReward;

    // cached components:
    [Header("References")] public Transform CamPivot;
    [SerializeField] private Animator animator;
    [SerializeField] private CharacterController characterController;
    [SerializeField] private Camera playerCamera;
    [SerializeField] private MovementController movementController;
    [SerializeField] private JumpController jumpController;
    [SerializeField] private SwimController swimController;
    [SerializeField] private ParkourController parkourController;
    [SerializeField] private WeaponManager weaponManager;
    [SerializeField] private AbilityManager abilityManager;
    [SerializeField] private PlayerBountyTracker playerBountyTracker;
    [SerializeField] private PlayerRewardManager playerRewardManager;
    [SerializeField] private StatusEffectController statusEffectController;

    [Header("Health References")]
    // int element is index of material
    [SerializeField] private int matInd;
    /// <summary>
    /// Seconds the damage colour stays on the material before DamageCoroutine puts defaultColor
    /// back.
    /// </summary>
    [SerializeField] private float damageWaitTime;
    /// <summary>
    /// Replaced in Start by the material's own colour, so the inspector value only matters when
    /// meshRenderer is unassigned.
    /// </summary>
    [SerializeField] private Color defaultColor;
    [SerializeField] private Color damageColor;
    [SerializeField] private SkinnedMeshRenderer meshRenderer;

    /// <summary>
    /// Multiplier on AndroidInputSystem rotation, added to the orbit axes once per frame.
    /// </summary>
    [SerializeField] private float cameraSensitive = 0.1f;

    private CinemachineCamera cinemachineCamera;
    private CinemachineOrbitalFollow orbital;
    private CinemachineInputAxisController axisController;

    [Header("Networking")]
    [Tooltip("Enable sending movement packets to the server using ServerRPCController (MovePlayer).")]
    public bool SendNetworkMovement = true;
    [Tooltip("Enable sending rotation packets to the server using ServerRPCController (RotatePlayer).")]
    public bool SendNetworkRotation = true;

    /// <summary>
    /// Kept so a new hit can stop the running flash and restart its timer.
    /// </summary>
    private Coroutine damageCoroutine;

    [SerializeField] public bool isInWater;
    public float waterSurfaceY;

    private void OnEnable()
    {
        // Paired with OnDisable, so a deactivated player, such as one that Dead has switched off,
        // sends no movement RPCs.
        Observer.Movement += OnMove;
    }
    private void OnDisable()
    {
        Observer.Movement -= OnMove;
    }

    /// <summary>
    /// Runs from SetPlayerType, so that call must come after spawn and before Update relies on the
    /// sub-controllers or the map icon. A component that is neither assigned nor found makes its
    /// Initialize call throw. The icon is created before SetLocation, which colours it.
    /// </summary>
    private void Init()
    {
        // One-time initialization (these guards remain in case something changes)
        if (animator == null) animator = GetComponent<Animator>();
        if (characterController == null) characterController = GetComponent<CharacterController>();

        playerCamera = Camera.main;

        if (movementController == null) movementController = GetComponent<MovementController>();
        if (jumpController == null) jumpController = GetComponent<JumpController>();
        if (swimController == null) swimController = GetComponent<SwimController>();
        if (parkourController == null) parkourController = GetComponent<ParkourController>();
        if (weaponManager == null) weaponManager = GetComponent<WeaponManager>();
        if (abilityManager == null) abilityManager = GetComponent<AbilityManager>();
        if (playerBountyTracker == null) playerBountyTracker = GetComponent<PlayerBountyTracker>();
        if (playerRewardManager == null) playerRewardManager = GetComponent<PlayerRewardManager>();
        if (statusEffectController == null) statusEffectController = GetComponent<StatusEffectController>();

        movementController.Initialize(this, animator, characterController, jumpController, playerCamera);
        jumpController.Initialize(this, characterController);
        swimController.Initialize(this, animator, characterController);
        parkourController.Initialize(this, animator, characterController);
        weaponManager.Initialize(this, animator);
        abilityManager.Initialize(this, animator);
        playerBountyTracker.Initialize(this);
        playerRewardManager.Initialize(this);
        statusEffectController.Initialize(this, GetComponent<CharacterController>());
        mapIcon = Instantiate(mapIconPrefab, GameManager.Instance.GetBigMap().GetContent());

        SetLocation();
    }

    private void Start()
    {
        // ---- Safety: ensure meshRenderer is valid (in case inspector assignment failed) ----
        if (meshRenderer != null)
        {
            // Records the material's starting colour so the hit flash and Dead can restore it.
            defaultColor = meshRenderer.materials[matInd].color;
        }

        // On Android, the Cinemachine input axis controller is switched off so that Update can
        // drive the orbit axes from touch rotation instead.
        if(Application.platform == RuntimePlatform.Android)
        {
            if (orbital == null)
            {
                orbital = FindAnyObjectByType<CinemachineOrbitalFollow>();
            }

            if (axisController == null)
            {
                axisController = FindAnyObjectByType<CinemachineInputAxisController>();
                axisController.enabled = false;
            }
        }
    }

    public void Update()
    {
        // A dead player's object is inactive, but this guard also stops its map icon from moving.
        if (isDead) return;
        LocationUpdate();
        // Remote players only get their map icon updated; input and camera belong to the local
        // player.
        if (playerType == PlayerType.OtherPlayer) return;

        if (Application.platform == RuntimePlatform.Android)
        {
            if (orbital == null)
            {
                orbital = FindAnyObjectByType<CinemachineOrbitalFollow>();
            }

            if (axisController == null)
            {
                axisController = FindAnyObjectByType<CinemachineInputAxisController>();
                axisController.enabled = false;
            }
            // Input is added each frame; with Horizontal 0.5 and sensitivity 0.1, the horizontal
            // axis grows by 0.05 per frame. Vertical input is subtracted.
            orbital.HorizontalAxis.Value += AndroidInputSystem.Instance.Rotation.Horizontal * cameraSensitive;
            orbital.VerticalAxis.Value   -= AndroidInputSystem.Instance.Rotation.Vertical   * cameraSensitive;
        }

        // The three checks are independent: on the frame of a press, GetKey is true as well as
        // GetKeyDown, so both a down and a hold message are sent that frame.
        if (Input.GetKeyDown(KeyCode.Space) || AndroidInputSystem.Instance.Jump.IsDown)
        {
            var rpcActionPlayerJumpDown = new RpcActionPlayerJumpDown();
            rpcActionPlayerJumpDown.clientId = (byte)playerInfo.clientId;

            GameManager.Instance.PlayerJumpDownSent(rpcActionPlayerJumpDown);
        }

        if (Input.GetKey(KeyCode.Space) || AndroidInputSystem.Instance.Jump.IsHold)
        {
            var rpcActionPlayerJumpHold = new RpcActionPlayerJumpHold();
            rpcActionPlayerJumpHold.clientId = (byte)playerInfo.clientId;

            GameManager.Instance.PlayerJumpHoldSent(rpcActionPlayerJumpHold);
        }

        if (Input.GetKeyUp(KeyCode.Space) ||  AndroidInputSystem.Instance.Jump.IsUp)
        {
            var rpcActionPlayerJumpUp = new RpcActionPlayerJumpUp();
            rpcActionPlayerJumpUp.clientId = (byte)playerInfo.clientId;

            GameManager.Instance.PlayerJumpUpSent(rpcActionPlayerJumpUp);
        }
    }

    public void CharacterDetailSync(RpcCharacterStats stats)
    {
        // Health is applied even when the movement stats cannot be.
        SetHealth(stats.health);
        if (movementController != null)
        {
            GetMovementController().SetWalkSpeed(stats.walkSpeed);
            GetMovementController().SetStrafeSpeed(stats.strafeSpeed);
            GetMovementController().SetSprintSpeed(stats.sprintSpeed);
            GetMovementController().SetAcceleration(stats.acceleration);
            GetMovementController().SetDeceleration(stats.deceleration);
            GetMovementController().SetRotationSpeed(stats.rotationSpeed);

            // Jump height is set inside the movement branch, so it is skipped whenever
            // movementController is null.
            GetJumpController().SetJumpHeight(stats.jumpHeight);
            Debug.Log($"[PlayerController] Stats Synced: Walk={stats.walkSpeed}, HP={stats.health}");
        }
        else
        {
            Debug.LogWarning("[PlayerController] Nested 'movement' object was null. Used root moveSpeed.");
        }
    }
    
    /// <summary>
    /// Entry point for a spawned player: the camera is pointed at CamPivot before Init runs, and
    /// only for the local player.
    /// </summary>
    public void SetPlayerType(PlayerType playerType)
    {
        this.playerType = playerType;
        if(playerType == PlayerType.OurPlayer)
        {
            SetPlayerCinemachine();
        }
        Init();
    }

    /// <summary>
    /// The local player's icon gets myPlayerColor; every other player gets teamColor, whichever
    /// team they are on.
    /// </summary>
    public void SetLocation()
    {
        if(playerType == PlayerType.OurPlayer)
        {
            mapIcon.GetComponent<UnityEngine.UI.Image>().color = myPlayerColor;
        }
        else
        {
            if(playerTeam == Team.TeamA)
            {
                mapIcon.GetComponent<UnityEngine.UI.Image>().color = teamColor;
            }
            else
            {
                mapIcon.GetComponent<UnityEngine.UI.Image>().color = teamColor;
            }
        }
    }

    public void LocationUpdate()
    {
        // Recreates the icon if it has been destroyed, so it always exists before it is
        // positioned.
        if (mapIcon == null)
        {
            mapIcon = Instantiate(mapIconPrefab, GameManager.Instance.GetBigMap().GetContent());
        }
        mapIcon.anchoredPosition = GameManager.Instance.GetBigMap().WorldToMapPosition(transform.position);
        float rotation = transform.eulerAngles.y;
        // The yaw is negated because UI rotation about z is counterclockwise while world yaw turns
        // clockwise seen from above; facing yaw 90 gives z -90, with the icon turned to the right.
        mapIcon.localRotation = Quaternion.Euler(0f, 0f, -rotation);
    }

    public void SetPlayerCinemachine()
    {
        // Takes the first CinemachineCamera found; if there is none, the follow target stays
        // unchanged.
        cinemachineCamera = FindAnyObjectByType<CinemachineCamera>();
        if (cinemachineCamera != null)
        {
            cinemachineCamera.Follow = CamPivot;
        }
    }

    public List<Tower> GetPlayerTower()
    {
        return towers;
    }

    public void AddPlayerTower(Tower tower)
    {
        towers.Add(tower);
    }

    /// <summary>
    /// Appends the tower, then swaps the last entry with the first. From [A, B], adding M gives [A,
    /// B, M] and then [M, B, A]. On an empty list, M swaps with itself.
    /// </summary>
    public void AddMainPlayerTower(Tower tower)
    {
        towers.Add(tower);
        var OldMain = towers[towers.Count - 1];
        towers[towers.Count - 1] = towers[0];
        towers[0] = OldMain;
    }

    public void RemovePlayerTower(Tower tower)
    {
        // Only towers in the list are destroyed; any other tower is left alone.
        if (towers.Contains(tower))
        {
            towers.Remove(tower);
            Destroy(tower.gameObject);
        }
    }

    public PlayerType GetPlayerType()
    {
        return playerType;
    }

    public Team GetPlayerTeam()
    {
        return playerTeam;
    }

    public void SetTowerType(TowerType towerType)
    {
        this.towerType = towerType;
    }

    public TowerType GetTowerType()
    {
        return towerType;
    }

    public MovementController GetMovementController()
    {
        return movementController;
    }

    public JumpController GetJumpController()
    {
        return jumpController;
    }

    public SwimController GetSwimController()
    {
        return swimController;
    }

    public ParkourController GetParkourController()
    {
        return parkourController;
    }

    public WeaponManager GetWeaponManager()
    {
        return weaponManager;
    }

    public AbilityManager GetAbilityManager()
    {
        return abilityManager;
    }

    public PlayerBountyTracker GetPlayerBountyTracker()
    {
        return playerBountyTracker;
    }

    public PlayerRewardManager GetPlayerRewardManager()
    {
        return playerRewardManager;
    }
    
    public StatusEffectController GetStatusEffectController()
    {
        return statusEffectController;
    }

    public void SetPlayerInfo(PlayerInfo playerInfo)
    {
        this.playerInfo = playerInfo;
        // Also stores the info in WholeGameServerData and renames the object with the client id
        // and team for the hierarchy.
        WholeGameServerData.SetPlayerInfo(playerInfo);
        transform.name = $"Player | {playerInfo.clientId} | {playerInfo.team}";

        // Only the exact string "A" gives TeamA; any other value gives TeamB.
        if (playerInfo.team == "A")
        {
            playerTeam = Team.TeamA;
        }
        else
        {
            playerTeam = Team.TeamB;
        }
    }

    public PlayerInfo GetPlayerInfo()
    {
        return playerInfo;
    }

    public bool IsGrounded()
    {
        if (jumpController != null)
        {
            return jumpController.IsGrounded;
        }

        // Without a jump controller, the player counts as grounded.
        return true;
    }

    public bool IsInWater()
    {
        return isInWater;
    }

    public void SetWaterSurfaceY(float yLevel)
    {
        waterSurfaceY = yLevel;
    }

    public float GetWaterSurfaceY()
    {
        return waterSurfaceY;
    }

    // Damage 
    public void Damage()
    {
        // Stopping the earlier flash restarts the timer from the new hit; a dead player gets no
        // new flash.
        if (damageCoroutine != null)
        {
            StopCoroutine(damageCoroutine);
        }
        if (!isDead)
        {
            damageCoroutine = StartCoroutine(DamageCoroutine());
        }
    }

    public IEnumerator DamageCoroutine()
    {
        meshRenderer.materials[matInd].color = damageColor;
        yield return new WaitForSeconds(damageWaitTime);
        meshRenderer.materials[matInd].color = defaultColor;
    }

    /// <summary>
    /// Negative health becomes 0; the bar gets health / 100, so 75 gives 0.75.
    /// </summary>
    public void SetHealth(float health, bool send = false)
    {
        if (health < 0)
        {
            health = 0;
        }

        this.health = health;
        if (playerType == PlayerType.OurPlayer)
        {
            GameManager.Instance.GetUIController().SetHealthBar(health / 100);
        }
    }

    public float GetHealth()
    {
        return health;
    }

    public void Dead(long duration)
    {
        if (!isDead)
        {
            // isDead is set before RemoveStatusEffect, which therefore disables movement and
            // attack instead of enabling them.
            isDead = true;
            GetStatusEffectController().RemoveStatusEffect();
            if (destroyVfxPrefab != null)
            {
                Instantiate(destroyVfxPrefab, transform.position, Quaternion.identity);
            }
            if (playerType == PlayerType.OurPlayer)
            {
                // The respawn countdown gets the server's duration, and aiming is turned off
                // before the object is deactivated.
                GameManager.Instance.GetUIController().GetRespawn().SetTimeDuration(duration);
                GetMovementController().SetAiming(false);
            }
            // Deactivation ends a running hit flash before it restores the colour, so it is put
            // back here.
            if (meshRenderer != null) meshRenderer.materials[matInd].color = defaultColor;
            gameObject.SetActive(false);
        }
    }

    public void Respawn()
    {
        // Calling Respawn on a living player still clears its status effects.
        if (isDead)
        {
            isDead = false;
            gameObject.SetActive(true);
        }

        // Runs after isDead is cleared, so RemoveStatusEffect re-enables movement and attack.
        GetStatusEffectController().RemoveStatusEffect();
        // The camera is re-targeted and the respawn screen hidden only when this player's client
        // id matches the local client.
        if (Player.Data.Client == (byte)playerInfo.clientId)
        {
            SetPlayerCinemachine();
            GameManager.Instance.GetUIController().GetRespawn().State(false);
        }
    }

    public bool IsDead()
    {
        return isDead;
    }

    // Spirits
    public void AddSpirit(int spirit)
    {
        this.spirit += spirit;
        SetSpirit(this.spirit);
    }

    public void SubSpirit(int spirit)
    {
        this.spirit -= spirit;
        SetSpirit(this.spirit);
    }

    public void SetSpirit(int spirit)
    {
        this.spirit = spirit;
        if(playerType == PlayerType.OurPlayer)
        {
            GameManager.Instance.GetUIController().SetSpiritText(this.spirit);
        }
    }

    public int GetSpirit()
    {
        return spirit;
    }

    public void DamageReward(float damagePercent)
    {
        weaponManager.DamageReward(damagePercent);
    }

    public void DamageRewardExpired()
    {
        weaponManager.DamageRewardExpired();
    }

    /// <summary>
    /// All three movement controllers are toggled together so that no movement mode stays enabled
    /// while the others are off.
    /// </summary>
    public void SetCanMove(bool state)
    {
        movementController.CanMove(state);
        swimController.CanMove(state);
        jumpController.CanMove(state);
    }

    public void SetCanAttack(bool state)
    {
        weaponManager.CanAttack(state);
    }

    private void OnMove(float vertical, float horizontal, Quaternion rotation, bool sprint, float aimPitch, float aimYaw)
    {
        // Handles Observer.Movement; remote players receive the same event but send nothing.
        if (playerType == PlayerType.OtherPlayer) return;
        // The aimPitch sent is the main camera's x Euler angle, which Unity reports in the 0 to
        // 360 range.
        float cameraRot = Camera.main.transform.eulerAngles.x;

        ClientBehaviour.Instance.Rpc(new RpcActionPlayerMove
        {
            clientId = Player.Data.Client,
            vertical = vertical,
            horizontal = horizontal,
            rotation = new Utilities.SerializableQuaternion(rotation),
            sprint = sprint,
            aimPitch = cameraRot,
            tick = PingController.Instance.CurrentTick,
            aimYaw = aimYaw
        }, false);
    }
}
