/*
 * GameManager sits between the client network layer and the scene's game objects. Each "Received"
 * method takes an RPC action, finds the target player or tower by client id, and passes the data
 * to that object's controller. Each "Sent" method forwards a local action through
 * ClientBehaviour.Instance.Rpc. On every scene load it restores the client id, refreshes the
 * camera and UI references, and starts a retry coroutine that pings the server until
 * StaticData.Connected is set. SyncServerInfoReceived caches buildings, inventory and character
 * stats and then replies Ready; GameStarted later spawns players and towers from those caches, so
 * that data must arrive first.
 */
using Assets.Scripts.ClientNetcode;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// One GameManager is expected per scene. Awake assigns the static instance without checks, so the
/// most recently awoken object becomes Instance, and the getter falls back to a scene search when
/// nothing has awoken yet.
/// </summary>
public class GameManager : MonoBehaviour
{
    // Server-confirmed data cached from SyncServerInfo for stat lookups
    private List<RpcBuildingItem> cachedBuildings;
    /// <summary>
    /// Set by SyncServerInfoReceived and passed to each spawned player's weapon manager. It stays
    /// null until that message arrives, and the spawn code then skips the inventory step.
    /// </summary>
    private List<RpcInventoryItem> cachedInventory;
    /// <summary>
    /// SpawnPlayer searches this list by characterId twice: once to pick a prefab from attackType
    /// and once to apply stats. It reads the list directly, so it must be filled before GameStarted
    /// is handled.
    /// </summary>
    private List<RpcCharacterStats> cachedCharacters;


    [Header("Connection Settings")]
    [Tooltip("Seconds between automatic attempts to call ConnectToUnityServer")]
    [SerializeField] private float initialConnectDelay = 1f;
    [Tooltip("Maximum number of connection attempts before giving up (0 = unlimited)")]
    private int maxConnectAttempts = 30;

    /// <summary>
    /// Handle to the running retry loop, kept so GameStarted can stop it. Each scene load
    /// overwrites it with a new coroutine.
    /// </summary>
    private Coroutine connectCoroutine;

    private static GameManager instance;
    public static GameManager Instance
    {
        get
        {
            // Covers callers that ask for Instance before any GameManager's Awake has run. A
            // destroyed GameManager compares equal to null in Unity, so the search also runs again
            // after one is destroyed.
            if (instance == null)
            {
                // The result is cached, so the scene search only repeats while the cached value is
                // null.
                instance = FindObjectOfType<GameManager>();
            }
            return instance;
        }
    }

    [Header("Prefabs & Scene Objects")]
    [SerializeField] private PlayerController currPlayer;
    /// <summary>
    /// Team A character prefabs indexed by GetCharacter(attackType) - 1: slot 0 is melee and the
    /// fallback, slot 1 is range or ranged, slot 2 is throw. The list therefore needs three
    /// entries.
    /// </summary>
    [SerializeField] List<PlayerController> playerAList = new List<PlayerController>();
    /// <summary>
    /// Team B counterpart of playerAList with the same slot order; used when PlayerInfo.team is
    /// anything other than "A".
    /// </summary>
    [SerializeField] List<PlayerController> playerBList = new List<PlayerController>();
    /// <summary>
    /// Spawned team A players. SpawnPlayer adds to it and RemovePlayer removes from it.
    /// </summary>
    [SerializeField] List<PlayerController> allTeamAPlayers = new List<PlayerController>();
    [SerializeField] List<PlayerController> allTeamBPlayers = new List<PlayerController>();
    /// <summary>
    /// The lookup behind GetPlayer. Almost every Received handler goes through it, and an id that
    /// is not registered here makes the handler do nothing.
    /// </summary>
    private readonly Dictionary<int, PlayerController> playersByClientId = new Dictionary<int, PlayerController>();

    [Header("Loot")]
    [SerializeField] LootTableSO lootTableSO;
    /// <summary>
    /// Every loot instance spawned through LootSpawn. LootCollect searches it linearly by the
    /// loot's client id.
    /// </summary>
    [SerializeField] List<Loot> loots = new List<Loot>();

    [Header("Tower")]
    [SerializeField] TowerTableSO towerTableSO;
    /// <summary>
    /// Indexed by TowerPrefab: 0 for Cheif, 1 for General, 2 for any other tower type, so it needs
    /// at least three entries; towerBPrefab follows the same layout.
    /// </summary>
    [SerializeField] Tower[] towerAPrefab;
    [SerializeField] Tower[] towerBPrefab;
    /// <summary>
    /// Towers keyed by byte client id. SetTowers overwrites an existing entry with the same id,
    /// which lets a rebuilt or bought tower take over the id of the tower it replaces.
    /// </summary>
    private readonly Dictionary<byte, Tower> towersByClientId = new Dictionary<byte, Tower>();
    [SerializeField] List<Bullet> turretBullets = new List<Bullet>();

    [Header("Map Order")]
    [SerializeField] MapOrder currentMapOrder;
    [SerializeField] List<MapOrder> mapOrders = new List<MapOrder>();
    [SerializeField] Notification notificationPrefab;

    [Header("UI")]
    [SerializeField] private UIController uiController;

    [Header("Client Info (set from PlayerPrefs / login)")]
    [SerializeField] private string username;
    /// <summary>
    /// A value of 0 means no id; ConnectToUnityServer refuses to send the ping while it is 0.
    /// </summary>
    [SerializeField] private byte clientId;

    [Header("Game Over")]
    [SerializeField] private bool gameStarted = false;
    [SerializeField] private float gameDuration;
    [SerializeField] private long gameRemainingTicks;
    [SerializeField] private TMP_Text gameOverTimer;
    /// <summary>
    /// The server tick at which the match ends, taken from RpcActionGameStart. GameOverTimer
    /// subtracts PingController's current tick from it each physics step.
    /// </summary>
    private long gameOverTick;
    /// <summary>
    /// Receives the day/night start values in GameStarted. If it is missing, only a warning is
    /// logged.
    /// </summary>
    [SerializeField] private GameTimeController sun;

    // Main Camera cached for convenience (some scripts may rely on it)
    private Camera mainCamera;

    /// <summary>
    /// Subscribing here pairs with the unsubscribe in OnDisable, so an object that is disabled and
    /// re-enabled keeps exactly one sceneLoaded subscription.
    /// </summary>
    private void OnEnable()
    {
        // Register scene-loaded handler when this object becomes active
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        // Unregister to avoid duplicate calls when the object is disabled/destroyed
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Awake()
    {
        // Assigned without checks, so a second GameManager that awakens later replaces the first
        // as Instance.
        instance = this;
    }

    private void Start()
    {

        // Locks the cursor to the centre of the game window for the whole time this object exists.
        Cursor.lockState = CursorLockMode.Locked;
    }

    private void FixedUpdate()
    {
        // Runs at the physics rate rather than once per rendered frame, so the countdown text
        // refreshes at that rate.
        GameOverTimer();
    }

    private void GameOverTimer()
    {
        // Stays idle before GameStarted and after PlayerRemoveReceived or GameOver clears the
        // flag, so the "Game Over" text those handlers set is not overwritten.
        if (!gameStarted) return;

        // Worked example, assuming 50 ticks per second: gameOverTick 30000 and current tick 27000
        // give 3000 / 50 = 60 seconds. Once the end tick has passed, the difference goes negative
        // and is clamped to 0.
        long currentTick = PingController.Instance.CurrentTick;
        long ticksPerSecond = PingController.TicksPerSecond;

        // remaining time in seconds
        float remainingSeconds = (gameOverTick - currentTick) / (float)ticksPerSecond;

        // safety clamp
        remainingSeconds = Mathf.Max(0f, remainingSeconds);

        // The int cast truncates, so 59.9 seconds is formatted as 59.
        gameOverTimer.text = "Game Over in: " + CustomTime.FormatTime((int)remainingSeconds);
    }

    // Scene-loaded handler: called after a scene is fully loaded
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Make sure client id is restored
        string str = Player.Data.Client.ToString();
        // Player.Data.Client is turned into a string and parsed back. The (byte) cast keeps only
        // the low 8 bits, so a parsed 300 would become 44.
        if (!string.IsNullOrEmpty(str) && int.TryParse(str, out int parsedClientId))
        {
            SetClientId((byte)parsedClientId);
        }
        else
        {
            // clientId keeps whatever value it already had. If that value is 0, every connect
            // attempt returns early.
            Debug.LogWarning("GameManager: clientId not found in PlayerPrefs (or invalid). Defaulting to 0.");
        }

        // Refresh cached camera and useful references
        Debug.Log($"GameManager: Scene loaded: {scene.name} (mode: {mode})");
        // Re-queried on each load because a newly loaded scene can bring a different tagged main
        // camera.
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogWarning("GameManager: Main Camera not found (Camera.main == null). Some features may not work.");
        }

        if (uiController == null)
        {
            // Searches by the exact object name "Canvas". A canvas with another name, or one
            // without a UIController, leaves uiController null, and the bounty, reward, task and
            // game-over paths all call through it.
            var canvas = GameObject.Find("Canvas");
            if (canvas != null)
            {
                uiController = canvas.GetComponent<UIController>();
            }

            if (uiController == null)
            {
                Debug.LogWarning("GameManager: UIController not found on scene load. UI updates will be skipped.");
            }
        }

        // Try to connect to the Unity server with retries/back-off instead of a single connect attempt.
        connectCoroutine = StartCoroutine(ConnectToServerWithRetries());
    }

    /// <summary>
    /// Set the client id.
    /// </summary>
    /// <param name="newClientId"></param>
    public void SetClientId(byte newClientId)
    {
        // Only stores the id. ConnectToUnityServer copies it into Player.Data.Client at the moment
        // it sends the ping.
        clientId = newClientId;
        Debug.Log($"GameManager: Client ID set to {clientId}");
    }

    // Coroutine that repeatedly attempts to initiate a server connection until connected or until attempts exhausted
    private System.Collections.IEnumerator ConnectToServerWithRetries()
    {
        // With initialConnectDelay 1, the waits are 1, 1.5, 2.25, 3.375, about 5.06 and about 7.59
        // seconds, then 10 seconds for every later attempt. With the limit of 30 attempts the loop
        // runs for roughly 260 seconds, then ends without any log.
        int attempt = 0;
        // use the first wait as the initial connect delay
        float delay = Mathf.Max(0.1f, initialConnectDelay);

        // maxConnectAttempts == 0 means unlimited attempts
        while (maxConnectAttempts == 0 || attempt < maxConnectAttempts)
        {
            // Already connected -> stop retrying
            if (StaticData.Connected) yield break;

            // Counts calls, not sends. An attempt that returns early because the id is 0 or the
            // transport is down still uses up one of the allowed attempts.
            attempt++;
            Debug.Log($"GameManager: Connect attempt {attempt}...");

            // Each call runs the checks in ConnectToUnityServer again, so an id or transport that
            // becomes ready between attempts is picked up on the next one.
            ConnectToUnityServer();

            // Wait and let the network layer do its work (or fail).
            yield return new WaitForSeconds(delay);

            // If still not connected, grow the wait by 1.5x (capped at 10 seconds) to back off politely.
            delay = Mathf.Min(delay * 1.5f, 10f);
        }
        // If we reach here, attempts exhausted.
    }

    /// <summary>
    /// Send the initial ping to the server once the client id is set and the transport is connected.
    /// </summary>
    public void ConnectToUnityServer()
    {
        // The checks run in this order: already connected, missing client id, transport not up. A
        // ping is sent only when all three pass.
        if (StaticData.Connected) return;

        if (clientId == 0)
        {
            Debug.Log("Client ID not set. Cannot connect to server.");
            return;
        }

        if (!ClientBehaviour.Instance.IsConnected)
        {
            Debug.Log("TCP/UDP not connected yet. Waiting...");
            return;
        }

        // Written back so that handlers comparing against Player.Data.Client use the same id that
        // was sent in the ping.
        Player.Data.Client = clientId;
        Debug.Log("Client id set, initiating ping to server");
        // The ping passes false as the second argument, the same flag used by the hold and up
        // input messages. Ready, purchases and tower buys pass true.
        ClientBehaviour.Instance.Rpc(new RpcActionSendPing { clientId = clientId }, false);
    }

    public void SendPind(RpcActionSendPing rpcAction, IPEndPoint remoteEP)
    {
    }

    /// <summary>
    /// Handle the game started and spawn the player.
    /// </summary>
    /// <param name="rpcAction"></param>
    public void GameStarted(RpcActionGameStart rpcAction)
    {
        // Stop any pending connect coroutine so we do not attempt to reconnect after the game starts
        if (connectCoroutine != null)
        {
            // Ends the retry loop even if StaticData.Connected has not yet been set; otherwise the
            // loop would keep calling ConnectToUnityServer until its attempt limit.
            StopCoroutine(connectCoroutine);
            connectCoroutine = null;
        }

        Debug.Log("Position Received " + rpcAction.playerPosition.ToVector3() + " to Client " + rpcAction.clientId);
        Debug.Log("Rotation Received " + rpcAction.playerRotation.ToQuaternion() + " to Client " + rpcAction.clientId);

        Debug.Log("Spawning player Client");
        // Players spawn before towers because SpawnPlayerTower finds the owner through GetPlayer,
        // which only succeeds after SpawnPlayer has registered the player.
        SpawnPlayer(rpcAction);
        SpawnPlayerTower(rpcAction);

        gameOverTick = rpcAction.gameOverTick;
        // Setting this flag starts the countdown in GameOverTimer on the next physics step.
        gameStarted = true;

        // Sync the client's TimeOfDayController to the server-provided day/night cycle

        float gameDurationMinutes = rpcAction.gameDurationMinutes;
        // A local 50 ticks per second, used only for the sun calculation; the countdown uses
        // PingController.TicksPerSecond instead.
        const long TicksPerSecond = 50L;
        // 3000 ticks per minute. Example: gameOverTick 100000 with a 10 minute game gives 100000 -
        // 30000 = 70000, and that value is passed to sun.Initialize.
        const long TicksPerMinute = TicksPerSecond * 60L;

        // total duration in ticks (float -> long)
        long totalDurationTicks = (long)(gameDurationMinutes * TicksPerMinute);

        // compute remaining ticks
        long remainingTicks = gameOverTick - totalDurationTicks;

        if (sun != null)
        {
            sun.Initialize(remainingTicks, gameDurationMinutes);
        }
        else
        {
            Debug.LogWarning("[Client] No GameTimeController (Directional Light) found in scene.");
        }
    }

    /// <summary>
    /// Move the Absolute position of the player
    /// </summary>
    /// <param name="rpcAction"></param>
    public void PlayerMove(RpcActionPlayerMove rpcAction)
    {
    }


    /// <summary>
    /// Move the Absolute position of the player
    /// </summary>
    /// <param name="rpcAction"></param>
    public void AbsolutePlayerTransform(RpcActionPlayerPositionRotation rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            // Pitch and yaw arrive multiplied by 100, so 4550 becomes 45.5 degrees; roll is fixed
            // at 0.
            Quaternion rotation = Quaternion.Euler(rpcAction.rotationPitch / 100f, rpcAction.rotationYaw / 100f, 0);
            // Passes position, rotation, server tick, last processed input tick, velocity,
            // grounded state, and aimPitch (also scaled by 100) to MovementController in a single
            // call.
            player.GetComponent<MovementController>().PositionRotationSync(rpcAction.position.ToVector3(), rotation, rpcAction.serverTick, rpcAction.lastProcessedInputTick, rpcAction.velocity.ToVector3(), rpcAction.isGrounded, rpcAction.aimPitch/100f);
        }
    }

    public void PlayerHealthReceived(RpcActionPlayerHealth rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            // Health is set for every health type. Damage() is called only when healthType is
            // Damage, so other types change the value without the damage reaction.
            player.SetHealth(rpcAction.health);
            if (rpcAction.healthType == HealthType.Damage)
            {
                player.Damage();
            }
        }
    }

    public void PlayerSpiritReceived(RpcActionPlayerSpirit rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            Debug.Log("Spirit: " + rpcAction.spirit);
            // Applied to any registered player, the local one included.
            player.SetSpirit(rpcAction.spirit);
        }
    }

    public void PlayerJumpDownReceived(RpcActionPlayerJumpDown rpcAction)
    {
        // Skips messages about the local client id.
        if (Player.Data.Client != rpcAction.clientId)
        {
            PlayerController player = GetPlayer(rpcAction.clientId);
            if (player != null)
            {

            }
        }
    }

    public void PlayerJumpDownSent(RpcActionPlayerJumpDown rpcAction)
    {
        // Jump down uses Rpc's default second argument, while the hold and up variants of attacks
        // pass false explicitly.
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void PlayerJumpHoldReceived(RpcActionPlayerJumpHold rpcAction)
    {
        if (Player.Data.Client != rpcAction.clientId)
        {
            PlayerController player = GetPlayer(rpcAction.clientId);
            if (player != null)
            {

            }
        }
    }

    public void PlayerJumpHoldSent(RpcActionPlayerJumpHold rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void PlayerJumpUpReceived(RpcActionPlayerJumpUp rpcAction)
    {
        if (Player.Data.Client != rpcAction.clientId)
        {
            PlayerController player = GetPlayer(rpcAction.clientId);
            if (player != null)
            {

            }
        }
    }

    public void PlayerJumpUpSent(RpcActionPlayerJumpUp rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void SyncServerInfoReceived(RpcActionSyncServerInfo rpcAction)
    {
        // The null-conditional counts let the log line work even when the server leaves a section
        // null.
        int invCount = rpcAction.inventory?.Count ?? 0;
        int bldCount = rpcAction.buildings?.Count ?? 0;
        int charCount = rpcAction.characters?.Count ?? 0;
        Debug.Log($"[Client] SyncServerInfo received — inventory: {invCount}, buildings: {bldCount}, characters: {charCount}");

        // The lists are stored by reference and replace any earlier cache.
        // ApplyBuildingStatsToTower and the inventory step in SpawnPlayer skip a section that is
        // null.
        cachedBuildings = rpcAction.buildings;
        cachedInventory = rpcAction.inventory;
        cachedCharacters = rpcAction.characters;

        // Signal readiness to the server so it can spawn towers and start the game timer.
        ClientBehaviour.Instance.Rpc(new Assets.Scripts.ClientNetcode.RpcActionReady { clientId = Player.Data.Client }, true);
        // Ready is sent only after the caches are filled, so a GameStart that follows it can spawn
        // from them.
        Debug.Log("[Client] Ready sent to server");
    }

    public void RpcActionRequestGameOver()
    {
        // Sends only the local client id, with the true flag.
        ClientBehaviour.Instance.Rpc(new Assets.Scripts.ClientNetcode.RpcActionRequestGameOver
        {
            clientId = Player.Data.Client
        }, true);
    }

    public void ApplyBuildingStatsToTower(Tower tower)
    {
        // Returns with no change when no cache has arrived or the tower type has no building name,
        // leaving the prefab's own values in place.
        if (cachedBuildings == null) return;
        string buildingName = GetBuildingNameForTowerType(tower.GetTowerType());
        if (buildingName == null) return;

        // The first building whose name matches is used. Cheif, General and Soldier towers all
        // read the shared "Tower" entry.
        RpcBuildingItem building = cachedBuildings.Find(x => x.name == buildingName);
        if (building != null)
        {
            // Logs the whole building record as JSON before it is applied.
            Debug.Log(JsonSerializer.Serialize(building));
            tower.SetHealth(building.health);
            // Only turrets receive attack, fire rate and bullet speed; every other tower takes
            // health alone.
            if (tower is Turret turret)
            {
                turret.damage = building.attack;
                turret.fireRate = building.fireRate;
                turret.bulletSpeed = building.bulletSpeed;
            }
        }
    }

    /// <summary>
    /// Maps a tower type to its building name in the server cache. Any type not listed returns
    /// null, which makes ApplyBuildingStatsToTower skip the tower.
    /// </summary>
    private string GetBuildingNameForTowerType(TowerType type)
    {
        switch (type)
        {
            case TowerType.Shop: return "Shop";
            case TowerType.House: return "House";
            case TowerType.Turret: return "Turret";
            case TowerType.Cheif:
            case TowerType.General:
            case TowerType.Soldier: return "Tower";
            default: return null;
        }
    }

    /// <summary>
    /// Unlike the ability handlers further down, the attack handlers do not skip the local client,
    /// so the local player's weapon manager also receives its own attack messages.
    /// </summary>
    public void LightAttackDownReceived(RpcActionLightAttackDown rpcAction)
    {
        var player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().WeaponLightAttackDown(rpcAction);
    }

    /// <summary>
    /// Light attack down uses the default Rpc flag; the hold and up messages below pass false.
    /// </summary>
    public void LightAttackDownSent(RpcActionLightAttackDown rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void LightAttackHoldReceived(RpcActionLightAttackHold rpcAction)
    {
        var player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().WeaponLightAttackHold(rpcAction);
    }

    public void LightAttackHoldSent(RpcActionLightAttackHold rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }

    public void LightAttackUpReceived(RpcActionLightAttackUp rpcAction)
    {
        var player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().WeaponLightAttackUp(rpcAction);
    }

    public void LightAttackUpSent(RpcActionLightAttackUp rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }

    public void HeavyAttackDownReceived(RpcActionHeavyAttackDown rpcAction)
    {
        var player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().WeaponHeavyAttackDown(rpcAction);
    }

    /// <summary>
    /// Same flag split as the light attack: down uses the default, hold and up pass false.
    /// </summary>
    public void HeavyAttackDownSent(RpcActionHeavyAttackDown rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void HeavyAttackHoldReceived(RpcActionHeavyAttackHold rpcAction)
    {
        var player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().WeaponHeavyAttackHold(rpcAction);
    }

    public void HeavyAttackHoldSent(RpcActionHeavyAttackHold rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }

    public void HeavyAttackUpReceived(RpcActionHeavyAttackUp rpcAction)
    {
        var player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().WeaponHeavyAttackUp(rpcAction);
    }

    public void HeavyAttackUpSent(RpcActionHeavyAttackUp rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }


    public void ShieldUpReceived(RpcActionShieldUp rpcAction)
    {
        var player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().ShieldUp(rpcAction);
    }

    public void ShieldUpSent(RpcActionShieldUp rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }


    public void ShieldDownReceived(RpcActionShieldDown rpcAction)
    {
        var player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().ShieldDown(rpcAction);
    }

    public void ShieldDownSent(RpcActionShieldDown rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }

    public void WeaponSwitchReceived(RpcActionWeaponSwitch rpcAction)
    {
        // Only currentWeapon is passed on, not the whole message.
        var player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().WeaponSwitch(rpcAction.currentWeapon);
    }

    public void WeaponSwitchSent(RpcActionWeaponSwitch rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }

    public void WeaponPurchaseReceived(RpcActionWeaponPurchase rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetWeaponManager().WeaponPurchaseHandle(rpcAction);
    }

    public void WeaponPurchaseSent(RpcActionWeaponPurchase rpcAction)
    {
        // Purchases are sent with true, the same flag used by Ready and tower buys.
        ClientBehaviour.Instance.Rpc(rpcAction, true);
    }

    public void AbilityPurchaseReceived(RpcActionAbilityPurchase rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
            player.GetAbilityManager().AbilityPurchaseHandle(rpcAction);

    }

    public void AbilityPurchaseSent(RpcActionAbilityPurchase rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, true);
    }

    public void PrimaryAbilityDownReceived(RpcActionPrimaryAbilityDown rpcAction)
    {
        // The primary and secondary ability handlers ignore messages about the local client id.
        if (Player.Data.Client != rpcAction.clientId)
        {
            var player = GetPlayer(rpcAction.clientId);
            if (player != null)
                player.GetAbilityManager().PrimaryAbilityDown(rpcAction);
        }
    }

    public void PrimaryAbilityDownSent(RpcActionPrimaryAbilityDown rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }

    public void PrimaryAbilityHoldReceived(RpcActionPrimaryAbilityHold rpcAction)
    {
        if (Player.Data.Client != rpcAction.clientId)
        {

            var player = GetPlayer(rpcAction.clientId);
            if (player != null)
                player.GetAbilityManager().PrimaryAbilityHold(rpcAction);
        }
    }

    public void PrimaryAbilityHoldSent(RpcActionPrimaryAbilityHold rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }

    public void PrimaryAbilityUpReceived(RpcActionPrimaryAbilityUp rpcAction)
    {
        if (Player.Data.Client != rpcAction.clientId)
        {
            var player = GetPlayer(rpcAction.clientId);
            if (player != null)
                player.GetAbilityManager().PrimaryAbilityUp(rpcAction);
        }
    }

    public void PrimaryAbilityUpSent(RpcActionPrimaryAbilityUp rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }


    public void SecondryAbilityDownReceived(RpcActionSecondryAbilityDown rpcAction)
    {
        if (Player.Data.Client != rpcAction.clientId)
        {
            var player = GetPlayer(rpcAction.clientId);
            if (player != null)
            {
                player.GetAbilityManager().SecondryAbilityDown(rpcAction);
            }
        }
    }

    public void SecondryAbilityDownSent(RpcActionSecondryAbilityDown rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }


    public void SecondryAbilityHoldReceived(RpcActionSecondryAbilityHold rpcAction)
    {
        if (Player.Data.Client != rpcAction.clientId)
        {
            var player = GetPlayer(rpcAction.clientId);
            if (player != null)
            {
                player.GetAbilityManager().SecondryAbilityHold(rpcAction);
            }
        }
    }

    public void SecondryAbilityHoldSent(RpcActionSecondryAbilityHold rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }

    public void SecondryAbilityUpReceived(RpcActionSecondryAbilityUp rpcAction)
    {
        if (Player.Data.Client != rpcAction.clientId)
        {
            var player = GetPlayer(rpcAction.clientId);
            if (player != null)
                player.GetAbilityManager().SecondryAbilityUp(rpcAction);
        }
    }

    public void SecondryAbilityUpSent(RpcActionSecondryAbilityUp rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction, false);
    }


    public void LootSpawn(RpcActionLootSpawn rpcAction)
    {
        // The loot is matched by display name against the loot table, and an unknown name spawns
        // nothing.
        LootItem lootItem = GetLootTable().Items.Find(lootItem => lootItem.displayName.Equals(rpcAction.name));

        if (lootItem != null)
        {
            Loot l = Instantiate(lootItem.prefab);
            // Registered in loots right after instantiation, before its position and data are set.
            SetLoots(l);
            l.transform.position = rpcAction.position.ToVector3();
            l.transform.rotation = rpcAction.rotation.ToQuaternion();
            // The loot's own client id comes from the message, and LootCollect later matches on
            // that id.
            l.SetData(rpcAction.name, rpcAction.clientId, rpcAction.value);
        }
    }

    public void LootCollect(RpcActionLootCollect rpcAction)
    {
        // Matches the first loot whose GetClientID equals the message's lootClientId; an unknown
        // id does nothing.
        Loot l = GetLoots().Find(loot => loot.GetClientID().Equals(rpcAction.lootClientId));
        if (l != null)
        {
            l.LootCollected();
        }
    }

    public void TowerSpawn(RpcActionTowerSpawn rpcAction)
    {
        SpawmEmptyPlace(rpcAction);
    }

    private void SpawmEmptyPlace(RpcActionTowerSpawn rpcAction)
    {
        // The first tower table entry whose type matches is used; an unmatched type spawns
        // nothing.
        TowerItem x = GetTowerTable().Items.Find(towerItem => towerItem.type.Equals(rpcAction.towerType));

        if (x != null)
        {
            // Cheif towers are spawned without an owner. Every other type needs the owning player
            // registered, otherwise nothing is spawned.
            if (rpcAction.towerType == TowerType.Cheif)
            {
                Tower y = Instantiate(x.TeamAPrefab);
                y.transform.position = rpcAction.position.ToVector3();
                y.transform.rotation = rpcAction.rotation.ToQuaternion();
                y.SetClientId(rpcAction.clientId);
                SetTowers(y);
                // SetData runs after registration in towersByClientId.
                y.SetData();
            }
            else
            {
                PlayerController p = GetPlayer(rpcAction.clientId);
                if (p != null)
                {
                    Tower y = Instantiate(x.TeamAPrefab);
                    y.transform.position = rpcAction.position.ToVector3();
                    y.transform.rotation = rpcAction.rotation.ToQuaternion();
                    y.SetClientId(rpcAction.clientId);
                    SetTowers(y);
                    y.SetData();
                    y.SetPlayerController(p);
                    // Added as an extra tower of the owning player, not as the main tower.
                    p.AddPlayerTower(y);
                }
            }
        }
    }


    public void TowerDestroyReceived(RpcActionTowerDestroy rpcAction)
    {

        Debug.Log("Tower Destroy: " + rpcAction.towerClientId);

        // An unknown tower id is ignored completely, including the removal.
        if (towersByClientId.TryGetValue(rpcAction.towerClientId, out Tower tower))
        {
            TowerItem x = GetTowerTable().Items.Find(towerItem => towerItem.type.Equals(rpcAction.towerType));
            if (x != null)
            {
                Debug.Log("Tower Destroy: Got Prefab");

                // The replacement is registered under the old tower's id, so it takes the old
                // entry's place before Remove runs on the old tower.
                PlayerController p = GetPlayer(rpcAction.clientId);
                if (p != null)
                {
                    Debug.Log("Tower Destroy: Got Player");

                    // The replacement gets the destroyed tower's id and the rebuild flag. If the
                    // table entry or the player is missing, the old tower is still removed but
                    // nothing replaces it.
                    Tower y = Instantiate(x.TeamAPrefab);
                    y.transform.position = rpcAction.position.ToVector3();
                    y.transform.rotation = rpcAction.rotation.ToQuaternion();
                    y.SetClientId(rpcAction.towerClientId);
                    SetTowers(y);
                    y.SetData();
                    y.SetPlayerController(p);
                    y.SetRebuild(true);
                }


            }

            // Called on the old instance in every branch where the id was found.
            tower.Remove();
            Debug.Log("Tower Destroy: Remove");

        }

    }

    public void TowerDestroySent(RpcActionTowerDestroy rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void TowerBuyReceived(RpcActionTowerBuy rpcAction)
    {
        // The existing tower's transform is read before Remove, so the new tower takes its exact
        // position and rotation. An unknown id does nothing.
        if (towersByClientId.TryGetValue(rpcAction.towerClientId, out Tower tower))
        {
            SpawmTowerPlace(rpcAction, tower.transform);
            tower.Remove();
        }
    }

    private void SpawmTowerPlace(RpcActionTowerBuy rpcAction, Transform trans)
    {
        TowerItem x = GetTowerTable().Items.Find(towerItem => towerItem.type.Equals(rpcAction.towerType));

        if (x != null)
        {
            // Like the empty-place spawn, Cheif towers are made without an owner or team choice.
            if (rpcAction.towerType == TowerType.Cheif)
            {
                Tower y = Instantiate(x.TeamAPrefab);
                y.transform.position = trans.position;
                y.transform.rotation = trans.rotation;
                y.SetClientId(rpcAction.towerClientId);
                SetTowers(y);
                y.SetData();
            }
            else
            {
                PlayerController p = GetPlayer(rpcAction.clientId);
                if (p != null)
                {
                    Tower y = null;

                    // The prefab follows teamType from the message: TeamA uses TeamAPrefab and any
                    // other team uses TeamBPrefab.
                    if (rpcAction.teamType == Team.TeamA)
                    {
                        y = Instantiate(x.TeamAPrefab, trans.position, trans.rotation);
                    }
                    else
                    {
                        y = Instantiate(x.TeamBPrefab, trans.position, trans.rotation);
                    }
                    
                    // Here SetPlayerController runs before SetData, and the server building stats
                    // are applied after SetData.
                    y.SetClientId(rpcAction.towerClientId);
                    SetTowers(y);
                    y.SetPlayerController(p);
                    y.SetData();
                    ApplyBuildingStatsToTower(y);

                    // A bought tower of the player's own tower type becomes the main tower; any
                    // other type is added as an extra tower.
                    if (p.GetTowerType() == rpcAction.towerType)
                    {
                        p.AddMainPlayerTower(y);
                    }
                    else
                    {
                        p.AddPlayerTower(y);
                    }
                }
            }
        }
    }

    public void TowerBuySent(RpcActionTowerBuy rpcAction)
    {
        // Sent with the true flag, like purchases.
        ClientBehaviour.Instance.Rpc(rpcAction, true);
    }


    public void TurretRotation(RpcActionTurretRotation rpcAction)
    {
        if (towersByClientId.TryGetValue(rpcAction.turretClientId, out Tower tower))
        {
            if (tower is Turret turret)
            {
            }
        }
    }

    public void TurretBullet(RpcActionTurretBullet rpcAction)
    {
        if (towersByClientId.TryGetValue(rpcAction.turretClientId, out Tower tower))
        {
            if (tower is Turret turret)
            {
            }
        }
    }

    public void TowerHealthReceived(RpcActionTowerHealth rpcAction)
    {
        Debug.Log("Tower Health: " + rpcAction.towerClient + " : " + rpcAction.health);

        // Unknown tower ids are ignored. As with players, Damage() is called only for the Damage
        // health type.
        if (towersByClientId.TryGetValue(rpcAction.towerClient, out Tower tower))
        {
            Debug.Log("Tower Health: " + rpcAction.towerClient + " : " + rpcAction.health);

            tower.SetHealth(rpcAction.health);
            if (rpcAction.healthType == HealthType.Damage)
            {
                tower.Damage();
            }
        }
    }

    public void TowerHealthSent(RpcActionTowerHealth rpcAction)
    {
    }


    public void BountyAddReceived(RpcActionBountyAdd rpcAction)
    {
        // Only the local client's bounties are tracked. The Bounty is first added to the UI bounty
        // manager, and what that call returns is stored on the player's tracker.
        if (Player.Data.Client == rpcAction.clientId)
        {
            PlayerController player = GetPlayer(rpcAction.clientId);
            if (player != null)
                player.GetPlayerBountyTracker().AddBounty(uiController.GetBountyManager().AddBounty(new Bounty(rpcAction)));
        }
    }

    public void BountyAddSent(RpcActionBountyAdd rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void BountyRemoveReceived(RpcActionBountyRemove rpcAction)
    {
        if (Player.Data.Client == rpcAction.clientId)
        {
            PlayerController player = GetPlayer(rpcAction.clientId);
            if (player != null)
                player.GetPlayerBountyTracker().RemoveBounty(new Bounty(rpcAction));
        }
    }

    public void BountyRemoveSent(RpcActionBountyRemove rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void RewardAddReceived(RpcActionRewardAdd rpcAction)
    {
        if (Player.Data.Client == rpcAction.clientId)
        {
            PlayerController player = GetPlayer(rpcAction.clientId);
            // Same pattern as bounties: the UI reward manager's AddReward result is stored on the
            // local player's reward manager.
            if (player != null)
                player.GetPlayerRewardManager().AddReward(uiController.GetRewardManager().AddReward(new Reward(rpcAction)));
        }
    }

    public void RewardAddSent(RpcActionRewardAdd rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void RewardRemoveReceived(RpcActionRewardRemove rpcAction)
    {
        Debug.Log("Reward Remove Received: " + rpcAction.rewardType + " for Client: " + rpcAction.clientId);

        if (Player.Data.Client == rpcAction.clientId)
        {
            PlayerController player = GetPlayer(rpcAction.clientId);
            if (player != null)
                player.GetPlayerRewardManager().RemoveReward(rpcAction);
        }
    }

    public void RewardRemoveSent(RpcActionRewardRemove rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void MapOrderAddRecieve(RpcActionMapOrderAdd rpcAction)
    {
        // Builds the order from ids. The giver and a color are set only when the giver is
        // registered, and each tower endpoint that is found is highlighted in that color.
        MapOrder mapOrder = new MapOrder();

        Reward reward = new Reward(rpcAction.reward);
        PlayerController player = GetPlayer(rpcAction.orderGiverClient);
        if (player != null)
        {
            mapOrder.OrderGiver = player;
            mapOrder.OrderColor = OrderColorGenerator.GetNextColor();
        }


        if (towersByClientId.TryGetValue(rpcAction.fromTowerClient, out Tower fromTower))
        {
            mapOrder.FromLocation = fromTower.mapIcon;
            fromTower.mapIcon.Select(mapOrder.OrderColor);
        }
        if (towersByClientId.TryGetValue(rpcAction.toTowerClient, out Tower toTower))
        {
            mapOrder.ToLocation = toTower.mapIcon;
            toTower.mapIcon.Select(mapOrder.OrderColor);
        }

        // CreateMapOrder reads ToLocation's tower, so the destination tower must be registered for
        // this call to work.
        CreateMapOrder(mapOrder, reward);
    }

    public void MapOrderAddSent(RpcActionMapOrderAdd rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void MapOrderRemoveRecieve(RpcActionMapOrderRemove rpcAction)
    {
        // Only the source tower's icon is deselected.
        if (towersByClientId.TryGetValue(rpcAction.fromTowerClient, out Tower tower))
        {
            //Deselect
            tower.mapIcon.DeSelect();
        }
    }

    public void MapOrderRemoveSent(RpcActionMapOrderRemove rpcAction, PlayerController player)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void PlayerRemoveReceived(RpcActionPlayerRemove rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.looserPlayer);
        if (player != null)
        {
            // For the local player, the individual game-over screen is shown and the countdown is
            // frozen on "Game Over"; other players are only removed.
            if (player.GetPlayerType() == PlayerType.OurPlayer)
            {
                uiController.GetGameOver().IndividualGameOver();
                gameStarted = false;
                gameOverTimer.text = "Game Over";
            }


            // Runs for every registered player, including the local one.
            RemovePlayer(player);
        }
    }

    public void PlayerRemoveSent(RpcActionPlayerRemove rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void PlayerDeadReceived(RpcActionPlayerDead rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            Debug.Log("Player Dead: " + rpcAction.clientId + " for duration: " + rpcAction.duration);
            // The death duration comes from the server and is passed to the player as received.
            player.Dead(rpcAction.duration);

        }
    }

    public void PlayerDeadSent(RpcActionPlayerDead rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void PlayerRespawnReceived(RpcActionPlayerRespawn rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            player.Respawn();

        }
    }

    public void PlayerRespawnSent(RpcActionPlayerRespawn rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void GameOver(RpcActionGameOver rpcAction)
    {
        // looserTeam is handed to SetWinnerTeam before FinalGameOver shows the end screen.
        // Clearing gameStarted stops GameOverTimer from overwriting the "Game Over" text.
        uiController.GetGameOver().SetWinnerTeam(rpcAction.looserTeam);
        uiController.GetGameOver().FinalGameOver();
        gameStarted = false;
        gameOverTimer.text = "Game Over";
    }

    public void DaggerReceived(RpcActionDagger rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            // The weapon handler returns an IEnumerator that is run as a coroutine on this
            // GameManager. It therefore stops if this object is disabled or destroyed, not when
            // the player is.
            StartCoroutine(player.GetWeaponManager().DaggerHandle(rpcAction));
        }
    }

    public void DaggerSent(RpcActionDagger rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void DualDaggersReceived(RpcActionDualDaggers rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            StartCoroutine(player.GetWeaponManager().DualDaggerHandle(rpcAction));
        }
    }

    public void RpcActionDualDaggersSent(RpcActionDualDaggers rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void SwordReceived(RpcActionSword rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            StartCoroutine(player.GetWeaponManager().SwordHandle(rpcAction));
        }
    }

    public void SwordSent(RpcActionSword rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void CrossbowReceived(RpcActionCrossbow rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            StartCoroutine(player.GetWeaponManager().CrossbowHandle(rpcAction));
        }
    }

    public void CrossbowSent(RpcActionCrossbow rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void ChakramReceived(RpcActionChakram rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            StartCoroutine(player.GetWeaponManager().ChakramHandle(rpcAction));
        }
    }

    public void ChakramSent(RpcActionChakram rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void PlaceLandmineReceived(RpcActionPlaceLandmine rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            StartCoroutine(player.GetWeaponManager().PlaceLandMineHandle(rpcAction));
        }
    }

    public void PlaceLandmineSent(RpcActionPlaceLandmine rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void DestroyLandmineReceived(RpcActionDestroyLandmine rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            // Unlike placing, destroying a landmine is a direct call, not a coroutine.
            player.GetWeaponManager().DestroyLandMineHandle(rpcAction);
        }
    }

    public void DestroyLandmineSent(RpcActionDestroyLandmine rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void InvisibleAbilityReceived(RpcActionInvisibleAbility rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            // Ability handlers in this group apply to every registered player, the local one
            // included.
            player.GetAbilityManager().InvisibleAbility(rpcAction);
        }
    }

    public void InvisibleAbilitySent(RpcActionInvisibleAbility rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void ChainChakramAbilityReceived(RpcActionChainChakramAbility rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            player.GetAbilityManager().ChainChakramAbility(rpcAction);
        }
    }

    public void ChainChakramAbilitySent(RpcActionChainChakramAbility rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void ChainChakramNextTargetReceived(RpcActionChainChakramNextTarget rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            player.GetAbilityManager().ChainChakramNextTarget(rpcAction);
        }
    }

    public void ChainChakramNextTargetSent(RpcActionChainChakramNextTarget rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void ArrowRainAbilityReceived(RpcActionArrowRainAbility rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            player.GetAbilityManager().ArrowRainAbility(rpcAction);
        }
    }

    public void ArrowRainAbilitySent(RpcActionArrowRainAbility rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }


    public void StatusEffectReceived(RpcActionStatusEffect rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            // The whole status message is passed to the player's StatusEffectController.
            player.GetStatusEffectController().ApplyStatus(rpcAction);
        }
    }

    public void StatusEffectSent(RpcActionStatusEffect rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void ParkourActionReceived(RpcActionParkourAction rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            // The whole parkour message is passed to the player's ParkourController.
            player.GetParkourController().PerformParkour(rpcAction);
        }
    }

    public void ParkourActionSent(RpcActionParkourAction rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }

    public void JumpActionReceived(RpcActionJumpAction rpcAction)
    {
        PlayerController player = GetPlayer(rpcAction.clientId);
        if (player != null)
        {
            // Calls Jump() without any data from the message, and also does so for the local
            // client.
            player.GetJumpController().Jump();
        }
    }

    public void JumpActionSent(RpcActionJumpAction rpcAction)
    {
        ClientBehaviour.Instance.Rpc(rpcAction);
    }






    /// <summary>
    /// A two-click sequence. The first click on a tower with an owner starts an order from it,
    /// while a click on an ownerless tower just deselects that icon. A second click on the same
    /// icon cancels the order; a click on a different icon sets the destination, sends the order
    /// and clears currentMapOrder.
    /// </summary>
    public void CreateMapOrder(LocationIcon icon)
    {
        if (currentMapOrder?.FromLocation == null)
        {
            if (icon.GetTower().GetPlayerController() == null)
            {
                icon.DeSelect();
            }
            else
            {
                currentMapOrder = new MapOrder();
                currentMapOrder.OrderGiver = currPlayer;
                currentMapOrder.FromLocation = icon;
                currentMapOrder.OrderColor = OrderColorGenerator.GetNextColor();
                icon.Select(currentMapOrder.OrderColor);
                // Added to mapOrders at the first click; neither the cancel branch nor the
                // completion branch removes it from that list.
                mapOrders.Add(currentMapOrder);
                Debug.Log("FromLocation: " + icon.GetTower().GetClientId());
            }
        }
        else
        {
            if (currentMapOrder.FromLocation == icon)
            {
                // Cancelling only drops the reference; the source icon keeps the color given to it
                // at the first click.
                currentMapOrder = null;
            }
            else
            {
                currentMapOrder.ToLocation = icon;
                icon.Select(currentMapOrder.OrderColor);
                // This branch only sends the request. The task text is built in
                // CreateMapOrder(MapOrder, Reward), which MapOrderAddRecieve calls.
                OnMapOrderComplete(currentMapOrder);
                currentMapOrder = null;
                Debug.Log("ToLocation: " + icon.GetTower().GetClientId());
            }
        }
    }

    public void CreateMapOrder(MapOrder mapOrder, Reward reward)
    {
        // The description uses the destination tower's type and client id, for example "Go Acquire
        // Turret 12".
        string discription = string.Format("Go Acquire {0} {1}", mapOrder.ToLocation.GetTower().GetTowerType(), mapOrder.ToLocation.GetTower().GetClientId());
        // Reward duration is a tick count, shown in seconds.
        string reawrd = string.Format("+{0} {1} For {2}", reward.rewardValue, reward.rewardType, CustomTime.FormatTime((int)(reward.rewardDurationTick / PingController.TicksPerSecond)));

        // Example: rewardDurationTick 1500 with 50 ticks per second gives 30, which
        // CustomTime.FormatTime formats.
        ShowNotification(discription);
        uiController.GetTaskScript().AddTask(discription, reawrd);
    }

    private void OnMapOrderComplete(MapOrder mapOrder)
    {
        // Only the giver, source and destination ids are filled. The giver's int client id is
        // narrowed to byte.
        MapOrderAddSent(new RpcActionMapOrderAdd
        {
            orderGiverClient = (byte)mapOrder.OrderGiver.GetPlayerInfo().clientId,
            fromTowerClient = mapOrder.FromLocation.GetTower().GetClientId(),
            toTowerClient = mapOrder.ToLocation.GetTower().GetClientId(),
        });
    }

    public void ShowNotification(string msg)
    {
        // Every message instantiates its own copy of the notification prefab.
        Notification newNotification = Instantiate(notificationPrefab);
        newNotification.SetData(msg);
    }


    public PlayerController GetCurrentPlayer()
    {
        return currPlayer;
    }

    public void SetCurrentPlayer(PlayerController playerController)
    {
        currPlayer = playerController;
        // Team A players get the big map rotated. uiController must already be set when this runs.
        if (currPlayer.GetPlayerTeam() == Team.TeamA)
        {
            uiController.GetBigMap().RotateMap();
        }
    }

    public void RemovePlayer(PlayerController player)
    {
        // The player is removed from the id map and its team list before it is destroyed, so later
        // GetPlayer calls return null instead of a destroyed object.
        playersByClientId.Remove(player.GetPlayerInfo().clientId);
        if (player.GetPlayerTeam() == Team.TeamA)
        {
            allTeamAPlayers.Remove(player);
        }
        else
        {
            allTeamBPlayers.Remove(player);
        }
        Destroy(player.gameObject);
    }


    public PlayerController GetPlayer(int clientId)
    {
        // TryGetValue leaves player null for an unknown id, and every handler treats null as a
        // reason to ignore the message.
        playersByClientId.TryGetValue(clientId, out PlayerController player);
        return player;
    }

    public Dictionary<int, PlayerController> GetAllPlayerList()
    {
        // Returns the live dictionary rather than a copy, so callers see later spawns and removals
        // and can change the registry.
        return playersByClientId;
    }

    public List<PlayerController> GetAllTeamAPlayerList()
    {
        return allTeamAPlayers;
    }

    public List<PlayerController> GetAllTeamBPlayerList()
    {
        return allTeamBPlayers;
    }


    public LootTableSO GetLootTable()
    {
        return lootTableSO;
    }


    public TowerTableSO GetTowerTable()
    {
        return towerTableSO;
    }

    public void SetLoots(Loot loot)
    {
        loots.Add(loot);
    }

    public List<Loot> GetLoots()
    {
        return loots;
    }

    public void SetTowers(Tower tower)
    {
        // Indexer assignment replaces any tower already registered under the same id without
        // warning.
        towersByClientId[tower.GetClientId()] = tower;
    }

    public void RemoveTowers(Tower tower)
    {
    }

    public Dictionary<byte, Tower> GetTowers()
    {
        return towersByClientId;
    }

    public void SetTurretBullets(Bullet bullet)
    {
        turretBullets.Add(bullet);
    }

    public void RemoveTurretBullets(Bullet bullet)
    {
        turretBullets.Remove(bullet);
    }

    public List<Bullet> GetTurretBullets()
    {
        return turretBullets;
    }

    public UIController GetUIController()
    {
        return uiController;
    }

    public BigMap GetBigMap()
    {
        return uiController.GetBigMap();
    }

    public void AddTask(string discription, string reward)
    {
        uiController.GetTaskScript().AddTask(discription, reward);
    }

    public void RemoveTask()
    {
        uiController.GetTaskScript().RemoveTask();
    }


    public void SpawnEnemyTower(byte clientId, Vector3 position, Quaternion rotation)
    {

    }

    public void SpawnPlayer(RpcActionGameStart spawnState_MP)
    {
        Debug.Log($"SpawnPlayer: Player: {(int)spawnState_MP.clientId} : {Player.Data.Client}");

        if (spawnState_MP.clientId == Player.Data.Client)
        {
            // Player info comes from WholeGameServerData, looked up by client id; an id missing
            // from that list spawns nothing.
            PlayerInfo player = WholeGameServerData.GameServerData.data.players.Find(x=>x.clientId.Equals((int)spawnState_MP.clientId));
            if(player != null){
                PlayerController p = null;
                // The matching character's attackType picks the prefab slot through GetCharacter,
                // for example "ranged" gives 2, which is index 1.
                string type = cachedCharacters.Find(c => c.id == player.characterId).attackType;
                
                // The team is compared to the string "A"; any other value uses the team B prefab
                // and list.
                if (player.team == "A")
                {
                    p = Instantiate(playerAList[GetCharacter(type) - 1], spawnState_MP.playerPosition.ToVector3(), spawnState_MP.playerRotation.ToQuaternion());
                    allTeamAPlayers.Add(p);
                }
                else
                {
                    p = Instantiate(playerBList[GetCharacter(type) - 1], spawnState_MP.playerPosition.ToVector3(), spawnState_MP.playerRotation.ToQuaternion());
                    allTeamBPlayers.Add(p);
                }

                Debug.Log($"SpawnPlayer: Player: {(int)spawnState_MP.clientId}");
                p.SetPlayerInfo(player);
                p.SetPlayerType(PlayerType.OurPlayer);
                // Health starts at 100 before CharacterDetailSync applies the server stats.
                p.SetHealth(100);

                uiController.SetClientIdText(player.clientId.ToString());
                uiController.SetCategoryText(spawnState_MP.towerType.ToString());
                // Registered before the stat sync and before SetCurrentPlayer, so GetPlayer finds
                // this player from here on.
                playersByClientId[p.GetPlayerInfo().clientId] = p;

                // Apply server-confirmed character stats (server overrides client defaults)
                RpcCharacterStats charStats = cachedCharacters.Find(c => c.id == player.characterId);
                p.CharacterDetailSync(charStats);

                // Apply server-confirmed inventory weapon stats
                if (cachedInventory != null)
                    p.GetWeaponManager().ApplyInventoryStats(cachedInventory);

                // Runs last, so the player is already registered and synced when it becomes the
                // current player.
                SetCurrentPlayer(p);
            }
            
        }
        else
        {
            PlayerInfo player = WholeGameServerData.GameServerData.data.players.Find(x=>x.clientId.Equals((int)spawnState_MP.clientId));
            if(player != null){
                PlayerController p = null;
                string type = cachedCharacters.Find(c => c.id == player.characterId).attackType;
                
                if (player.team == "A")
                {
                    p = Instantiate(playerAList[GetCharacter(type) - 1], spawnState_MP.playerPosition.ToVector3(), spawnState_MP.playerRotation.ToQuaternion());
                    allTeamAPlayers.Add(p);
                }
                else
                {
                    p = Instantiate(playerBList[GetCharacter(type) - 1], spawnState_MP.playerPosition.ToVector3(), spawnState_MP.playerRotation.ToQuaternion());
                    allTeamBPlayers.Add(p);
                }
                
                Debug.Log($"SpawnPlayer: Player: {(int)spawnState_MP.clientId}");
                p.SetPlayerInfo(player);
                // Other players get the OtherPlayer type, no client id or category text, and are
                // never made the current player.
                p.SetPlayerType(PlayerType.OtherPlayer);
                p.SetHealth(100);

                playersByClientId[p.GetPlayerInfo().clientId] = p;

                // Apply server-confirmed character stats
                RpcCharacterStats charStats = cachedCharacters.Find(c => c.id == player.characterId);
                p.CharacterDetailSync(charStats);

                if (cachedInventory != null)
                    p.GetWeaponManager().ApplyInventoryStats(cachedInventory);
            }
            
        }
    }


    /// <summary>
    /// Lowercased first, so "Ranged" and "RANGE" both give 2. Unknown names fall back to 1, the
    /// melee slot.
    /// </summary>
    private int GetCharacter(string characterName)
    {
        // Normalize input
        characterName = characterName.ToLower();

        switch (characterName)
        {
            case "melee":
                return 1;
            case "range":
            case "ranged":
                return 2;
            case "throw":
                return 3;
            default:
                return 1;
        }
    }

    /// <summary>
    /// Both branches do the same work. The home tower takes its player's client id, so in
    /// towersByClientId a player and their home tower share an id, and its rotation comes from
    /// playerRotation.
    /// </summary>
    public void SpawnPlayerTower(RpcActionGameStart spawnState_MP)
    {
        if (spawnState_MP.clientId == Player.Data.Client)
        {
            PlayerController p = GetPlayer(spawnState_MP.clientId);
            if (p != null)
            {
                Debug.Log("Player Team: " + p.GetPlayerInfo().team);

                Tower playerTower = null;
                if (p.GetPlayerInfo().team.Equals("A"))
                {
                    playerTower = Instantiate(towerAPrefab[TowerPrefab(spawnState_MP.towerType)], spawnState_MP.towerPosition.ToVector3(), spawnState_MP.playerRotation.ToQuaternion());
                }
                else
                {
                    playerTower = Instantiate(towerBPrefab[TowerPrefab(spawnState_MP.towerType)], spawnState_MP.towerPosition.ToVector3(), spawnState_MP.playerRotation.ToQuaternion());
                }
                // This path calls SetData with the owner, unlike the parameterless SetData used by
                // the message spawn paths.
                playerTower.SetData(p);
                playerTower.SetClientId(spawnState_MP.clientId);
                p.AddPlayerTower(playerTower);
                // Stores the tower type on the player; SpawmTowerPlace later compares against it
                // to decide which bought tower becomes the main tower.
                p.SetTowerType(spawnState_MP.towerType);
                SetTowers(playerTower);
            }
        }
        else
        {
            PlayerController p = GetPlayer(spawnState_MP.clientId);
            if (p != null)
            {
                Debug.Log("Player Team: " + p.GetPlayerInfo().team);

                Tower playerTower = null;
                if (p.GetPlayerInfo().team.Equals("A"))
                {
                    playerTower = Instantiate(towerAPrefab[TowerPrefab(spawnState_MP.towerType)], spawnState_MP.towerPosition.ToVector3(), spawnState_MP.playerRotation.ToQuaternion());
                }
                else
                {
                    playerTower = Instantiate(towerBPrefab[TowerPrefab(spawnState_MP.towerType)], spawnState_MP.towerPosition.ToVector3(), spawnState_MP.playerRotation.ToQuaternion());
                }
                playerTower.SetData(p);
                playerTower.SetClientId(spawnState_MP.clientId);
                p.AddPlayerTower(playerTower);
                p.SetTowerType(spawnState_MP.towerType);
                SetTowers(playerTower);
            }
        }
    }


    /// <summary>
    /// Example: General gives index 1, while Soldier, Turret, Shop and House all share index 2.
    /// </summary>
    private int TowerPrefab(TowerType towerType)
    {
        switch (towerType)
        {
            case TowerType.Cheif:
                return 0;
            case TowerType.General:
                return 1;
            default:
                return 2;
        }
    }
}
