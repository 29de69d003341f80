/*
 * Connects the game client to its server over two encrypted links and turns what arrives into RPC
 * action objects for the game, handled on Unity's physics tick. Outgoing actions are
 * MessagePack-serialized with a two-byte action type in front and encrypted with AES-GCM through
 * one shared helper keyed from the player's secret. They are then sent either as length-prefixed
 * TCP frames or as fixed-size UDP fragments. On UDP, a receive loop passes raw datagrams through a
 * channel to a processing loop that decrypts, reassembles and parses them; on TCP, a receive loop
 * decrypts each frame and either completes a waiting request or queues a pushed message. Both
 * paths feed the MessagesToProcess channel that FixedUpdate drains into the RPC dispatcher, which
 * calls GameManager. Request ids for both links come from shared counters seeded by the TCP
 * handshake and go into every nonce, so each id in one direction must be new under the same key.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading.Tasks;
using Assets.Scripts.ClientNetcode;
using MessagePack;
using UnityEngine;
using System.Buffers.Binary;
using System.Threading;
using System.Threading.Channels;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Modes;
using System.Collections.Concurrent;
using System.Collections.Generic;

/// <summary>
/// Unity component that owns both sockets, the crypto helper and the queues between background
/// network tasks and the main thread; Awake must run before any send, because it creates the
/// channels, sockets and helper that the send paths use.
/// </summary>
public class ClientBehaviour : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at the most recently awakened instance; other scripts reach Rpc
    /// and Request through it.
    /// </summary>
    public static ClientBehaviour Instance { get; private set; }

    /// <summary>
    /// One AES-GCM helper shared by the TCP and UDP paths for both encryption and decryption; built
    /// in Awake from the raw UTF-8 bytes of the player's secret key, with no hashing or derivation
    /// step.
    /// </summary>
    private AesGcmHelper aesGcmHelper;

    /// <summary>
    /// Cancelled by Cleanup. Its token stops retry and reconnect waits, and the receive loop checks
    /// it to decide whether an error is expected and whether to reconnect.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;

    /// <summary>
    /// Queue from both receive paths to FixedUpdate. Each entry carries the parsed message, the
    /// sender endpoint (null for TCP), the client id and request id from the wire header, and two
    /// transport flags.
    /// </summary>
    private Channel<(IRpcAction message, IPEndPoint remoteEP, int clientId, int requestId, bool isTcp, bool isBroadcast)> MessagesToProcess;

    #region TCP Connection
    /// <summary>
    /// Last TCP request id handed out. It is advanced atomically by GetNextTCPRequestId and seeded
    /// by the handshake only while it is still zero; being static, it is shared by every instance
    /// in the process.
    /// </summary>
    private static int _tcpRequestId = 0;

    private const int TcpPort = 7071;
    /// <summary>
    /// Written into nonce byte 5 on send; the receive side uses the server-to-client value, so
    /// client and server nonces differ even when they carry the same request id.
    /// </summary>
    private const byte TcpDirectionClientToServer = 0;
    private const byte TcpDirectionServerToClient = 1;
    private TcpClient tcpClient;
    private NetworkStream tcpStream;


    /// <summary>
    /// Only one frame may be written to the stream at a time; without this, overlapping RpcTcp and
    /// RequestTcp calls could interleave their bytes and corrupt the length-prefixed framing.
    /// </summary>
    private readonly SemaphoreSlim tcpWriteLock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Backing field for IsTCPConnected, serialized so its state is visible in the Inspector.
    /// </summary>
    [SerializeField] private bool _isTCPConnected;

    [Header("Debug")]
    [Tooltip("Artificial one-way TCP lag in ms. Set 0 to disable.")]
    [SerializeField] private int artificialTcpLagMs = 0;

    /// <summary>
    /// Maps a TCP request id to the task its RequestTcp caller awaits. The receive loop completes
    /// an entry when a response names that id; the loop's exit path and TCPCleanUp cancel and clear
    /// all entries.
    /// </summary>
    private readonly ConcurrentDictionary<int, TaskCompletionSource<IRpcAction>> _pendingRequests
        = new ConcurrentDictionary<int, TaskCompletionSource<IRpcAction>>();

    /// <summary>
    /// Kept so ReconnectTCP can connect again to the same address after the connection drops.
    /// </summary>
    private string _serverIP;
    /// <summary>
    /// Ten attempts with a one-second wait between them gives nine waits, about nine seconds of
    /// delay plus connect time, before ConnectTCP gives up.
    /// </summary>
    private const int TcpMaxRetries = 10;
    private const int TcpRetryDelayMs = 1000;


    #endregion

    #region UDP Connection

    /// <summary>
    /// Last UDP request id handed out; it shares the seeding rule of the TCP counter and is static
    /// in the same way.
    /// </summary>
    private static int _udpRequestId = 0;

    /// <summary>
    /// Each UDP fragment carries exactly this many plaintext bytes, zero-padded when the message
    /// runs short, so every datagram in either direction has the same length.
    /// </summary>
    private const int DataBlockSize = 1024;
    private const int TagSize = 16;
    private const int HeaderSize = 7;  // ClientId(1) + RequestId(4) + TotalPackets(1) + PacketIndex(1)
    private const int EncryptedBlockSize = DataBlockSize + TagSize;  // 1040
    /// <summary>
    /// ProcessReceiveUDPMessages drops any incoming datagram whose length differs from this value.
    /// </summary>
    private const int expectedSize = HeaderSize + EncryptedBlockSize;  // 1047

    private const byte DirectionClientToServer = 0;
    private const byte DirectionServerToClient = 1;
    private const int FragmentWindowSize = 128;  // Only accept fragments within 128 reqIds of highest completed

    /// <summary>
    /// Partial messages keyed by UDP request id. Only ProcessReceiveUDPMessages reads or changes
    /// it, and it is a field, so it survives ReInitiateUDP.
    /// </summary>
    private readonly Dictionary<int, ReassemblyBuffer> _pendingFragments = new();
    /// <summary>
    /// Highest UDP request id whose message has been fully reassembled. It starts at zero, so at
    /// first only ids of -128 or lower count as stale.
    /// </summary>
    private int _highestCompletedUdpReqId;

    /// <summary>
    /// Bound to port 0, so the OS picks the local port. The same socket both sends and receives,
    /// which means the server sees replies going back to the port the requests came from.
    /// </summary>
    private UdpClient UdpReceiverClient;

    /// <summary>
    /// Built once from the player's server address with UDP port 7070; left unchanged when UDP is
    /// reinitiated, because it is only created while null.
    /// </summary>
    private IPEndPoint serverIPEndpoint;

    /// <summary>
    /// Hands raw datagrams from ReceiveUDPMessages to ProcessReceiveUDPMessages; a new channel is
    /// made by each InitiateUDP and completed by UDPCleanUp.
    /// </summary>
    private Channel<(byte[] MessageBytes, IPEndPoint RemoteEP)> PacketReceivedUDP;

    [Header("Debug")]
    [Tooltip("Artificial one-way UDP lag in ms (applied to both send and receive). Set 0 to disable.")]
    [SerializeField] private int artificialUdpLagMs = 0;

    [SerializeField] private bool _isUDPConnected;

    #endregion

    /// <summary>
    /// True only while both flags are set. The UDP flag is raised as soon as a socket is opened,
    /// with no exchange with the server, so in practice this mostly follows the TCP connection.
    /// </summary>
    public bool IsConnected => IsTCPConnected && IsUDPConnected;

    /// <summary>
    /// A static constructor runs once before the class is first used, and it sets the process-wide
    /// default options, so every MessagePackSerializer call that takes no options, here and
    /// elsewhere, uses this resolver.
    /// </summary>
    static ClientBehaviour()
    {
        // The generated formatters come first; the standard resolver serves everything else.
        MessagePackSerializer.DefaultOptions = MessagePackSerializerOptions.Standard.WithResolver(
            MessagePack.Resolvers.CompositeResolver.Create(GeneratedMessagePackResolver.Instance, MessagePack.Resolvers.StandardResolver.Instance));
    }

    /// <summary>
    /// The order of steps matters. The crypto helper and the RPC channel must exist before any
    /// receive loop can decrypt or queue a message, and UDP is set up before the TCP connect task
    /// starts, because a successful connect restarts UDP.
    /// </summary>
    void Awake()
    {
        Debug.Log("[ClientBehaviour] Awake() - Initializing client...");
        Instance = this;
        cancellationTokenSource = new CancellationTokenSource();

        // The key is the secret string's UTF-8 bytes used directly, so its byte length, not its
        // character count, sets what the AES-GCM helper receives.
        byte[] secretKey = System.Text.Encoding.UTF8.GetBytes(Player.Data.SecretKey);
        aesGcmHelper = new AesGcmHelper(secretKey);

        InitiateRPC();
        InitiateUDP();
        // Returns at once; the connect loop runs on the thread pool so Awake does not block the
        // main thread for up to ten attempts.
        InitiateTCP();

        // Makes sure a tick manager exists in the scene, creating a bare GameObject with one if
        // none has registered itself yet.
        if(ClientTickManager.Instance == null)
        {
            GameObject newObject = new GameObject("ClientTickManager");
            newObject.AddComponent<ClientTickManager>();
            Debug.Log("ClientTickManager created automatically");
        }

        Debug.Log("[ClientBehaviour] Awake() - Initialized client");

    }

    /// <summary>
    /// Closes both sockets but does not cancel the token. As a result, the TCP receive loop that
    /// ends because its stream closed sees no cancellation and starts a reconnect.
    /// </summary>
    private void OnDisable()
    {
        UDPCleanUp();
        TCPCleanUp();
    }

    public void InitiateClient(byte clientId)
    {
    }

    /// <summary>
    /// OnDestroy and OnApplicationQuit both run Cleanup. Calling Cancel again on a token already
    /// cancelled has no further effect, and the cleanup helpers tolerate sockets that are already
    /// closed.
    /// </summary>
    void OnDestroy()
    {
        Cleanup();
    }

    void OnApplicationQuit()
    {
        Cleanup();
    }

    /// <summary>
    /// Cancels first, so that when closing the sockets makes the receive loops fail, they see a
    /// requested cancellation, skip error logging and do not reconnect.
    /// </summary>
    void Cleanup()
    {
        cancellationTokenSource.Cancel();

        UDPCleanUp();
        TCPCleanUp();

        Debug.Log($"[Cleanup] Client disconnected.");
    }


    /// <summary>
    /// One-way send; UDP is the default. The returned task finishes when the data has been handed
    /// to the socket, not when the server has received it.
    /// </summary>
    public async Task Rpc(IRpcAction rpcAction, bool useTCP = false)
    {
        if (!useTCP)
        {
            await RpcUdp(rpcAction);
        }
        else
        {
            await RpcTcp(rpcAction);
        }

    }


    /// <summary>
    /// Request/response calls go over TCP only. The result is null when TCP is not connected, and
    /// the task is cancelled if the connection drops or is cleaned up before the reply arrives.
    /// </summary>
    public async Task<IRpcAction> Request(IRpcAction rpcAction)
    {
        return await RequestTcp(rpcAction);
    }

    /// <summary>
    /// Drains every message queued since the last physics step, so all GameManager calls happen on
    /// Unity's main thread; the handlers' return values are not used.
    /// </summary>
    private void FixedUpdate()
    {
        while (MessagesToProcess.Reader.TryRead(out var method))
        {
            var (message, serverIP, clientId, requestId, isTcp, isTCPBroadcast) = method;
            var ret = RPC(message, serverIP, clientId);
        }
    }

    /// <summary>
    /// Dispatches on the message's Type and casts to the matching class. This works because
    /// ParseRpc chose the concrete class from the same type value; a null message, such as one of
    /// unknown type, is ignored.
    /// </summary>
    private IRpcAction RPC(IRpcAction message, IPEndPoint remoteEP, int clientId)
    {
        if (message == null) return null;

        switch (message.Type)
        {
            case RpcAction.SendPing:
                return RpcActionSendPing((RpcActionSendPing)message, remoteEP);
            case RpcAction.StartGame:
                return RpcActionGameStart((RpcActionGameStart)message);
            case RpcAction.PlayerMove:
                return RpcActionPlayerMove((RpcActionPlayerMove)message);
            case RpcAction.AbsolutePlayerTransform:
                return RpcActionPlayerPositionRotation((RpcActionPlayerPositionRotation)message);
            case RpcAction.PlayerHealth:
                return RpcActionPlayerHealth((RpcActionPlayerHealth)message);
            case RpcAction.PlayerSpirit:
                return RpcActionPlayerSpirit((RpcActionPlayerSpirit)message);
            case RpcAction.PlayerJumpDown:
                return RpcActionPlayerJumpDown((RpcActionPlayerJumpDown)message);
            case RpcAction.PlayerJumpHold:
                return RpcActionPlayerJumpHold((RpcActionPlayerJumpHold)message);
            case RpcAction.PlayerJumpUp:
                return RpcActionPlayerJumpUp((RpcActionPlayerJumpUp)message);
            case RpcAction.LightAttackDown:
                return RpcActionLightAttackDown((RpcActionLightAttackDown)message);
            case RpcAction.LightAttackHold:
                return RpcActionLightAttackHold((RpcActionLightAttackHold)message);
            case RpcAction.LightAttackUp:
                return RpcActionLightAttackUp((RpcActionLightAttackUp)message);
            case RpcAction.HeavyAttackDown:
                return RpcActionHeavyAttackDown((RpcActionHeavyAttackDown)message);
            case RpcAction.HeavyAttackHold:
                return RpcActionHeavyAttackHold((RpcActionHeavyAttackHold)message);
            case RpcAction.HeavyAttackUp:
                return RpcActionHeavyAttackUp((RpcActionHeavyAttackUp)message);
            case RpcAction.ShieldUp:
                return RpcActionShieldUp((RpcActionShieldUp)message);
            case RpcAction.ShieldDown:
                return RpcActionShieldDown((RpcActionShieldDown)message);
            case RpcAction.WeaponSwitch:
                return RpcActionWeaponSwitch((RpcActionWeaponSwitch)message);
            case RpcAction.WeaponPurchase:
                return RpcActionWeaponPurchase((RpcActionWeaponPurchase)message);
            case RpcAction.AbilityPurchase:
                return RpcActionAbilityPurchase((RpcActionAbilityPurchase)message);
            case RpcAction.PrimaryAbilityDown:
                return RpcActionPrimaryAbilityDown((RpcActionPrimaryAbilityDown)message);
            case RpcAction.PrimaryAbilityHold:
                return RpcActionPrimaryAbilityHold((RpcActionPrimaryAbilityHold)message);
            case RpcAction.PrimaryAbilityUp:
                return RpcActionPrimaryAbilityUp((RpcActionPrimaryAbilityUp)message);
            case RpcAction.SecondryAbilityDown:
                return RpcActionSecondryAbilityDown((RpcActionSecondryAbilityDown)message);
            case RpcAction.SecondryAbilityHold:
                return RpcActionSecondryAbilityHold((RpcActionSecondryAbilityHold)message);
            case RpcAction.SecondryAbilityUp:
                return RpcActionSecondryAbilityUp((RpcActionSecondryAbilityUp)message);
            case RpcAction.LootSpawn:
                return RpcActionLootSpawn((RpcActionLootSpawn)message);
            case RpcAction.LootCollect:
                return RpcActionLootCollect((RpcActionLootCollect)message);
            case RpcAction.TowerSpawn:
                return RpcActionTowerSpawn((RpcActionTowerSpawn)message);
            case RpcAction.TowerDestroy:
                return RpcActionTowerDestroy((RpcActionTowerDestroy)message);
            case RpcAction.TowerBuy:
                return RpcActionTowerBuy((RpcActionTowerBuy)message);
            case RpcAction.TurretRotation:
                return RpcActionTurretRotation((RpcActionTurretRotation)message);
            case RpcAction.TurretBullet:
                return RpcActionTurretBullet((RpcActionTurretBullet)message);
            case RpcAction.TowerHealth:
                return RpcActionTowerHealth((RpcActionTowerHealth)message);
            case RpcAction.BountyAdd:
                return RpcActionBountyAdd((RpcActionBountyAdd)message);
            case RpcAction.BountyRemove:
                return RpcActionBountyRemove((RpcActionBountyRemove)message);
            case RpcAction.RewardAdd:
                return RpcActionRewardAdd((RpcActionRewardAdd)message);
            case RpcAction.RewardRemove:
                return RpcActionRewardRemove((RpcActionRewardRemove)message);
            case RpcAction.MapOrderAdd:
                return RpcActionMapOrderAdd((RpcActionMapOrderAdd)message);
            case RpcAction.MapOrderRemove:
                return RpcActionMapOrderRemove((RpcActionMapOrderRemove)message);
            case RpcAction.PlayerRemove:
                return RpcActionPlayerRemove((RpcActionPlayerRemove)message);
            case RpcAction.PlayerDead:
                return RpcActionPlayerDead((RpcActionPlayerDead)message);
            case RpcAction.PlayerRespawn:
                return RpcActionPlayerRespawn((RpcActionPlayerRespawn)message);
            case RpcAction.GameOver:
                return RpcActionGameOver((RpcActionGameOver)message);
            case RpcAction.Dagger:
                return RpcActionDagger((RpcActionDagger)message);
            case RpcAction.DualDaggers:
                return RpcActionDualDaggers((RpcActionDualDaggers)message);
            case RpcAction.Sword:
                return RpcActionSword((RpcActionSword)message);
            case RpcAction.Crossbow:
                return RpcActionCrossbow((RpcActionCrossbow)message);
            case RpcAction.Chakram:
                return RpcActionChakram((RpcActionChakram)message);
            case RpcAction.PlaceLandmine:
                return RpcActionPlaceLandmine((RpcActionPlaceLandmine)message);
            case RpcAction.DestroyLandmine:
                return RpcActionDestroyLandmine((RpcActionDestroyLandmine)message);
            case RpcAction.InvisibleAbility:
                return RpcActionInvisibleAbility((RpcActionInvisibleAbility)message);
            case RpcAction.ChainChakramAbility:
                return RpcActionChainChakramAbility((RpcActionChainChakramAbility)message);
            case RpcAction.ChainChakramNextTarget:
                return RpcActionChainChakramNextTarget((RpcActionChainChakramNextTarget)message);
            case RpcAction.ArrowRainAbility:
                return RpcActionArrowRainAbility((RpcActionArrowRainAbility)message);
            case RpcAction.StatusEffect:
                return RpcActionStatusEffect((RpcActionStatusEffect)message);
            case RpcAction.ParkourAction:
                return RpcActionParkourAction((RpcActionParkourAction)message);
            case RpcAction.JumpAction:
                return RpcActionJumpAction((RpcActionJumpAction)message);
            case RpcAction.LatencyCheck:
                return RpcActionLatencyCheck((RpcActionLatencyCheck)message);
            case RpcAction.SyncServerInfo:
                return RpcActionSyncServerInfo((RpcActionSyncServerInfo)message);
            case RpcAction.RequestGameOver:
                return RpcActionRequestGameOverSent((RpcActionRequestGameOver)message);
            default:
                return null;
        }
    }
    #region RPC

    /// <summary>
    /// The first two bytes of data are the little-endian action type that the caller has already
    /// read, so only the rest goes to the deserializer. For UDP the rest also includes the zero
    /// padding of the last block; the deserializer reads one object from the start of the slice. An
    /// unknown type gives null, which RPC ignores.
    /// </summary>
    private IRpcAction ParseRpc(ReadOnlyMemory<byte> data, RpcAction Type)
    {
        var bytesToDeserialize = data.Slice(2);

        switch (Type)
        {
            case RpcAction.SendPing:
                return MessagePackSerializer.Deserialize<RpcActionSendPing>(bytesToDeserialize);
            case RpcAction.StartGame:
                return MessagePackSerializer.Deserialize<RpcActionGameStart>(bytesToDeserialize);
            case RpcAction.PlayerMove:
                return MessagePackSerializer.Deserialize<RpcActionPlayerMove>(bytesToDeserialize);
            case RpcAction.AbsolutePlayerTransform:
                return MessagePackSerializer.Deserialize<RpcActionPlayerPositionRotation>(bytesToDeserialize);
            case RpcAction.PlayerHealth:
                return MessagePackSerializer.Deserialize<RpcActionPlayerHealth>(bytesToDeserialize);
            case RpcAction.PlayerSpirit:
                return MessagePackSerializer.Deserialize<RpcActionPlayerSpirit>(bytesToDeserialize);
            case RpcAction.PlayerJumpDown:
                return MessagePackSerializer.Deserialize<RpcActionPlayerJumpDown>(bytesToDeserialize);
            case RpcAction.PlayerJumpHold:
                return MessagePackSerializer.Deserialize<RpcActionPlayerJumpHold>(bytesToDeserialize);
            case RpcAction.PlayerJumpUp:
                return MessagePackSerializer.Deserialize<RpcActionPlayerJumpUp>(bytesToDeserialize);
            case RpcAction.LightAttackDown:
                return MessagePackSerializer.Deserialize<RpcActionLightAttackDown>(bytesToDeserialize);
            case RpcAction.LightAttackHold:
                return MessagePackSerializer.Deserialize<RpcActionLightAttackHold>(bytesToDeserialize);
            case RpcAction.LightAttackUp:
                return MessagePackSerializer.Deserialize<RpcActionLightAttackUp>(bytesToDeserialize);
            case RpcAction.HeavyAttackDown:
                return MessagePackSerializer.Deserialize<RpcActionHeavyAttackDown>(bytesToDeserialize);
            case RpcAction.HeavyAttackHold:
                return MessagePackSerializer.Deserialize<RpcActionHeavyAttackHold>(bytesToDeserialize);
            case RpcAction.HeavyAttackUp:
                return MessagePackSerializer.Deserialize<RpcActionHeavyAttackUp>(bytesToDeserialize);
            case RpcAction.ShieldUp:
                return MessagePackSerializer.Deserialize<RpcActionShieldUp>(bytesToDeserialize);
            case RpcAction.ShieldDown:
                return MessagePackSerializer.Deserialize<RpcActionShieldDown>(bytesToDeserialize);
            case RpcAction.WeaponSwitch:
                return MessagePackSerializer.Deserialize<RpcActionWeaponSwitch>(bytesToDeserialize);
            case RpcAction.WeaponPurchase:
                return MessagePackSerializer.Deserialize<RpcActionWeaponPurchase>(bytesToDeserialize);
            case RpcAction.AbilityPurchase:
                return MessagePackSerializer.Deserialize<RpcActionAbilityPurchase>(bytesToDeserialize);
            case RpcAction.PrimaryAbilityDown:
                return MessagePackSerializer.Deserialize<RpcActionPrimaryAbilityDown>(bytesToDeserialize);
            case RpcAction.PrimaryAbilityHold:
                return MessagePackSerializer.Deserialize<RpcActionPrimaryAbilityHold>(bytesToDeserialize);
            case RpcAction.PrimaryAbilityUp:
                return MessagePackSerializer.Deserialize<RpcActionPrimaryAbilityUp>(bytesToDeserialize);
            case RpcAction.SecondryAbilityDown:
                return MessagePackSerializer.Deserialize<RpcActionSecondryAbilityDown>(bytesToDeserialize);
            case RpcAction.SecondryAbilityHold:
                return MessagePackSerializer.Deserialize<RpcActionSecondryAbilityHold>(bytesToDeserialize);
            case RpcAction.SecondryAbilityUp:
                return MessagePackSerializer.Deserialize<RpcActionSecondryAbilityUp>(bytesToDeserialize);
            case RpcAction.LootSpawn:
                return MessagePackSerializer.Deserialize<RpcActionLootSpawn>(bytesToDeserialize);
            case RpcAction.LootCollect:
                return MessagePackSerializer.Deserialize<RpcActionLootCollect>(bytesToDeserialize);
            case RpcAction.TowerSpawn:
                return MessagePackSerializer.Deserialize<RpcActionTowerSpawn>(bytesToDeserialize);
            case RpcAction.TowerDestroy:
                return MessagePackSerializer.Deserialize<RpcActionTowerDestroy>(bytesToDeserialize);
            case RpcAction.TowerBuy:
                return MessagePackSerializer.Deserialize<RpcActionTowerBuy>(bytesToDeserialize);
            case RpcAction.TurretRotation:
                return MessagePackSerializer.Deserialize<RpcActionTurretRotation>(bytesToDeserialize);
            case RpcAction.TurretBullet:
                return MessagePackSerializer.Deserialize<RpcActionTurretBullet>(bytesToDeserialize);
            case RpcAction.TowerHealth:
                return MessagePackSerializer.Deserialize<RpcActionTowerHealth>(bytesToDeserialize);
            case RpcAction.BountyAdd:
                return MessagePackSerializer.Deserialize<RpcActionBountyAdd>(bytesToDeserialize);
            case RpcAction.BountyRemove:
                return MessagePackSerializer.Deserialize<RpcActionBountyRemove>(bytesToDeserialize);
            case RpcAction.RewardAdd:
                return MessagePackSerializer.Deserialize<RpcActionRewardAdd>(bytesToDeserialize);
            case RpcAction.RewardRemove:
                return MessagePackSerializer.Deserialize<RpcActionRewardRemove>(bytesToDeserialize);
            case RpcAction.MapOrderAdd:
                return MessagePackSerializer.Deserialize<RpcActionMapOrderAdd>(bytesToDeserialize);
            case RpcAction.MapOrderRemove:
                return MessagePackSerializer.Deserialize<RpcActionMapOrderRemove>(bytesToDeserialize);
            case RpcAction.PlayerRemove:
                return MessagePackSerializer.Deserialize<RpcActionPlayerRemove>(bytesToDeserialize);
            case RpcAction.PlayerDead:
                return MessagePackSerializer.Deserialize<RpcActionPlayerDead>(bytesToDeserialize);
            case RpcAction.PlayerRespawn:
                return MessagePackSerializer.Deserialize<RpcActionPlayerRespawn>(bytesToDeserialize);
            case RpcAction.GameOver:
                return MessagePackSerializer.Deserialize<RpcActionGameOver>(bytesToDeserialize);
            case RpcAction.Dagger:
                return MessagePackSerializer.Deserialize<RpcActionDagger>(bytesToDeserialize);
            case RpcAction.DualDaggers:
                return MessagePackSerializer.Deserialize<RpcActionDualDaggers>(bytesToDeserialize);
            case RpcAction.Sword:
                return MessagePackSerializer.Deserialize<RpcActionSword>(bytesToDeserialize);
            case RpcAction.Crossbow:
                return MessagePackSerializer.Deserialize<RpcActionCrossbow>(bytesToDeserialize);
            case RpcAction.Chakram:
                return MessagePackSerializer.Deserialize<RpcActionChakram>(bytesToDeserialize);
            case RpcAction.PlaceLandmine:
                return MessagePackSerializer.Deserialize<RpcActionPlaceLandmine>(bytesToDeserialize);
            case RpcAction.DestroyLandmine:
                return MessagePackSerializer.Deserialize<RpcActionDestroyLandmine>(bytesToDeserialize);
            case RpcAction.InvisibleAbility:
                return MessagePackSerializer.Deserialize<RpcActionInvisibleAbility>(bytesToDeserialize);
            case RpcAction.ChainChakramAbility:
                return MessagePackSerializer.Deserialize<RpcActionChainChakramAbility>(bytesToDeserialize);
            case RpcAction.ChainChakramNextTarget:
                return MessagePackSerializer.Deserialize<RpcActionChainChakramNextTarget>(bytesToDeserialize);
            case RpcAction.ArrowRainAbility:
                return MessagePackSerializer.Deserialize<RpcActionArrowRainAbility>(bytesToDeserialize);
            case RpcAction.StatusEffect:
                return MessagePackSerializer.Deserialize<RpcActionStatusEffect>(bytesToDeserialize);
            case RpcAction.ParkourAction:
                return MessagePackSerializer.Deserialize<RpcActionParkourAction>(bytesToDeserialize);
            case RpcAction.JumpAction:
                return MessagePackSerializer.Deserialize<RpcActionJumpAction>(bytesToDeserialize);
            case RpcAction.LatencyCheck:
                return MessagePackSerializer.Deserialize<RpcActionLatencyCheck>(bytesToDeserialize);
            case RpcAction.SyncServerInfo:
                return MessagePackSerializer.Deserialize<RpcActionSyncServerInfo>(bytesToDeserialize);
            case RpcAction.RequestGameOver:
                return MessagePackSerializer.Deserialize<RpcActionRequestGameOver>(bytesToDeserialize);
            default:
                return null;
        }
    }

    /// <summary>
    /// Unbounded, so writers on background threads never wait and TryWrite does not fail while the
    /// channel is open; the queue grows if FixedUpdate falls behind.
    /// </summary>
    private void InitiateRPC()
    {
        MessagesToProcess = Channel.CreateUnbounded<(IRpcAction, IPEndPoint, int, int, bool, bool)>();

    }

    /// <summary>
    /// Only logs; the ping and its sender endpoint lead to no further action.
    /// </summary>
    private IRpcAction RpcActionSendPing(RpcActionSendPing data, IPEndPoint remoteEP)
    {
        Debug.Log($"RPC Action : Send Ping");

        return null;
    }
    /// <summary>
    /// Marks the client as connected in shared static state before GameManager starts the game, so
    /// code reached from GameStarted already sees the flag set.
    /// </summary>
    private IRpcAction RpcActionGameStart(RpcActionGameStart data)
    {
        Debug.Log($"RPC Action : Start Game");

        StaticData.Connected = true;

        GameManager.Instance.GameStarted(data);
        return null;
    }

    /// <summary>
    /// Like most handlers below, this logs, forwards the typed message to the GameManager method of
    /// the same action and returns null, because nothing is sent back to the server from here.
    /// </summary>
    private IRpcAction RpcActionPlayerMove(RpcActionPlayerMove data)
    {
        Debug.Log($"RPC Action : Move Player");

        GameManager.Instance.PlayerMove(data);

        return null;
    }

    private IRpcAction RpcActionPlayerPositionRotation(RpcActionPlayerPositionRotation data)
    {
        Debug.Log($"RPC Action : Absolute Player Transform");

        GameManager.Instance.AbsolutePlayerTransform(data);

        return null;
    }
    private IRpcAction RpcActionPlayerHealth(RpcActionPlayerHealth data)
    {
        Debug.Log($"RPC Action : Player Health");

        GameManager.Instance.PlayerHealthReceived(data);

        return null;
    }
    private IRpcAction RpcActionPlayerSpirit(RpcActionPlayerSpirit data)
    {
        Debug.Log($"RPC Action : Player Spirit");

        GameManager.Instance.PlayerSpiritReceived(data);

        return null;
    }

    /// <summary>
    /// The jump, attack, shield and ability handlers each come in Down, Hold and Up variants that
    /// map one-to-one onto separate GameManager methods, so adding a new input phase needs a new
    /// enum value, a ParseRpc case, an RPC case and a handler.
    /// </summary>
    private IRpcAction RpcActionPlayerJumpDown(RpcActionPlayerJumpDown data)
    {
        Debug.Log($"RPC Action : Player Jump Down");

        GameManager.Instance.PlayerJumpDownReceived(data);

        return null;
    }
    private IRpcAction RpcActionPlayerJumpHold(RpcActionPlayerJumpHold data)
    {
        Debug.Log($"RPC Action : Player Jump Hold");

        GameManager.Instance.PlayerJumpHoldReceived(data);

        return null;
    }
    private IRpcAction RpcActionPlayerJumpUp(RpcActionPlayerJumpUp data)
    {
        Debug.Log($"RPC Action : Player Jump Up");

        GameManager.Instance.PlayerJumpUpReceived(data);

        return null;
    }


    private IRpcAction RpcActionLightAttackDown(RpcActionLightAttackDown data)
    {
        Debug.Log($"RPC Action : Light Attack Down");

        GameManager.Instance.LightAttackDownReceived(data);

        return null;
    }
    private IRpcAction RpcActionLightAttackHold(RpcActionLightAttackHold data)
    {
        Debug.Log($"RPC Action : Light Attack Hold");

        GameManager.Instance.LightAttackHoldReceived(data);

        return null;
    }
    private IRpcAction RpcActionLightAttackUp(RpcActionLightAttackUp data)
    {
        Debug.Log($"RPC Action : Light Attack up");

        GameManager.Instance.LightAttackUpReceived(data);

        return null;
    }


    private IRpcAction RpcActionHeavyAttackDown(RpcActionHeavyAttackDown data)
    {
        Debug.Log($"RPC Action : Heavy Attack Down");

        GameManager.Instance.HeavyAttackDownReceived(data);

        return null;
    }
    private IRpcAction RpcActionHeavyAttackHold(RpcActionHeavyAttackHold data)
    {
        Debug.Log($"RPC Action : Heavy Attack Hold");

        GameManager.Instance.HeavyAttackHoldReceived(data);

        return null;
    }
    private IRpcAction RpcActionHeavyAttackUp(RpcActionHeavyAttackUp data)
    {
        Debug.Log($"RPC Action : Heavy Attack Up");

        GameManager.Instance.HeavyAttackUpReceived(data);

        return null;
    }

    private IRpcAction RpcActionShieldUp(RpcActionShieldUp data)
    {
        Debug.Log($"RPC Action : Shield Up");

        GameManager.Instance.ShieldUpReceived(data);

        return null;
    }
    private IRpcAction RpcActionShieldDown(RpcActionShieldDown data)
    {
        Debug.Log($"RPC Action : Shield Down");

        GameManager.Instance.ShieldDownReceived(data);

        return null;
    }


    private IRpcAction RpcActionWeaponSwitch(RpcActionWeaponSwitch data)
    {
        Debug.Log($"RPC Action : Weapon Switch");

        GameManager.Instance.WeaponSwitchReceived(data);

        return null;
    }
    private IRpcAction RpcActionWeaponPurchase(RpcActionWeaponPurchase data)
    {
        Debug.Log($"RPC Action : Weapon Purchase");

        GameManager.Instance.WeaponPurchaseReceived(data);

        return null;
    }
    private IRpcAction RpcActionAbilityPurchase(RpcActionAbilityPurchase data)
    {
        Debug.Log($"RPC Action : Ability Purchase");

        GameManager.Instance.AbilityPurchaseReceived(data);

        return null;
    }


    private IRpcAction RpcActionPrimaryAbilityDown(RpcActionPrimaryAbilityDown data)
    {
        Debug.Log($"RPC Action : Primary Ability Down");

        GameManager.Instance.PrimaryAbilityDownReceived(data);

        return null;
    }
    private IRpcAction RpcActionPrimaryAbilityHold(RpcActionPrimaryAbilityHold data)
    {
        Debug.Log($"RPC Action : Primary Ability Hold");

        GameManager.Instance.PrimaryAbilityHoldReceived(data);

        return null;
    }
    private IRpcAction RpcActionPrimaryAbilityUp(RpcActionPrimaryAbilityUp data)
    {
        Debug.Log($"RPC Action : Primary Ability up");

        GameManager.Instance.PrimaryAbilityUpReceived(data);

        return null;
    }


    private IRpcAction RpcActionSecondryAbilityDown(RpcActionSecondryAbilityDown data)
    {
        Debug.Log($"RPC Action : Secondry Ability Down");

        GameManager.Instance.SecondryAbilityDownReceived(data);

        return null;
    }
    private IRpcAction RpcActionSecondryAbilityHold(RpcActionSecondryAbilityHold data)
    {
        Debug.Log($"RPC Action : Secondry Ability Hold");

        GameManager.Instance.SecondryAbilityHoldReceived(data);

        return null;
    }
    private IRpcAction RpcActionSecondryAbilityUp(RpcActionSecondryAbilityUp data)
    {
        Debug.Log($"RPC Action : Secondry Ability Up");

        GameManager.Instance.SecondryAbilityUpReceived(data);

        return null;
    }


    private IRpcAction RpcActionLootSpawn(RpcActionLootSpawn data)
    {
        Debug.Log($"RPC Action : Loot Spawn");

        GameManager.Instance.LootSpawn(data);

        return null;
    }
    private IRpcAction RpcActionLootCollect(RpcActionLootCollect data)
    {
        Debug.Log($"RPC Action : Loot Collect");

        GameManager.Instance.LootCollect(data);

        return null;
    }


    private IRpcAction RpcActionTowerSpawn(RpcActionTowerSpawn data)
    {
        Debug.Log($"RPC Action : Tower Spawn");

        GameManager.Instance.TowerSpawn(data);

        return null;
    }
    private IRpcAction RpcActionTowerDestroy(RpcActionTowerDestroy data)
    {
        Debug.Log($"RPC Action : Tower Destroy");

        GameManager.Instance.TowerDestroyReceived(data);

        return null;
    }
    private IRpcAction RpcActionTowerBuy(RpcActionTowerBuy data)
    {
        Debug.Log($"RPC Action : Tower Buy");

        GameManager.Instance.TowerBuyReceived(data);

        return null;
    }

    private IRpcAction RpcActionTurretRotation(RpcActionTurretRotation data)
    {
        Debug.Log($"RPC Action : Turret Rotation");

        GameManager.Instance.TurretRotation(data);

        return null;
    }
    private IRpcAction RpcActionTurretBullet(RpcActionTurretBullet data)
    {
        Debug.Log($"RPC Action : Turret Bullet");

        GameManager.Instance.TurretBullet(data);

        return null;
    }

    private IRpcAction RpcActionTowerHealth(RpcActionTowerHealth data)
    {
        Debug.Log($"RPC Action : Tower Health");

        GameManager.Instance.TowerHealthReceived(data);

        return null;
    }


    private IRpcAction RpcActionBountyAdd(RpcActionBountyAdd data)
    {
        Debug.Log($"RPC Action : Bounty Add");

        GameManager.Instance.BountyAddReceived(data);

        return null;
    }
    private IRpcAction RpcActionBountyRemove(RpcActionBountyRemove data)
    {
        Debug.Log($"RPC Action : Bounty Remove");

        GameManager.Instance.BountyRemoveReceived(data);

        return null;
    }



    private IRpcAction RpcActionRewardAdd(RpcActionRewardAdd data)
    {
        Debug.Log($"RPC Action : Reward Add");

        GameManager.Instance.RewardAddReceived(data);

        return null;
    }
    private IRpcAction RpcActionRewardRemove(RpcActionRewardRemove data)
    {
        Debug.Log($"RPC Action : Reward Remove");

        GameManager.Instance.RewardRemoveReceived(data);

        return null;
    }


    private IRpcAction RpcActionMapOrderAdd(RpcActionMapOrderAdd data)
    {
        Debug.Log($"RPC Action : Map Order Add Recieve");

        GameManager.Instance.MapOrderAddRecieve(data);

        return null;
    }
    private IRpcAction RpcActionMapOrderRemove(RpcActionMapOrderRemove data)
    {
        Debug.Log($"RPC Action : Map Order Remove Recieve");

        GameManager.Instance.MapOrderRemoveRecieve(data);

        return null;
    }




    private IRpcAction RpcActionPlayerRemove(RpcActionPlayerRemove data)
    {
        Debug.Log($"RPC Action : Player Remove");

        GameManager.Instance.PlayerRemoveReceived(data);

        return null;
    }
    private IRpcAction RpcActionPlayerDead(RpcActionPlayerDead data)
    {
        Debug.Log($"RPC Action : Player Dead");

        GameManager.Instance.PlayerDeadReceived(data);

        return null;
    }
    private IRpcAction RpcActionPlayerRespawn(RpcActionPlayerRespawn data)
    {
        Debug.Log($"RPC Action : Player Respawn");

        GameManager.Instance.PlayerRespawnReceived(data);

        return null;
    }

    private IRpcAction RpcActionGameOver(RpcActionGameOver data)
    {
        Debug.Log($"RPC Action : Player Remove");

        GameManager.Instance.GameOver(data);

        return null;
    }


    #region Attack

    /// <summary>
    /// Weapon and ability events follow the same forward-only pattern; their payload classes come
    /// from ParseRpc, so the cast in RPC and the class used in ParseRpc must match.
    /// </summary>
    private IRpcAction RpcActionDagger(RpcActionDagger data)
    {
        Debug.Log($"RPC Action : Dagger");

        GameManager.Instance.DaggerReceived(data);

        return null;
    }

    private IRpcAction RpcActionDualDaggers(RpcActionDualDaggers data)
    {
        Debug.Log($"RPC Action : Dual Dagger");

        GameManager.Instance.DualDaggersReceived(data);

        return null;
    }

    private IRpcAction RpcActionSword(RpcActionSword data)
    {
        Debug.Log($"RPC Action : Sword");

        GameManager.Instance.SwordReceived(data);

        return null;
    }

    private IRpcAction RpcActionCrossbow(RpcActionCrossbow data)
    {
        Debug.Log($"RPC Action : Crossbow");

        GameManager.Instance.CrossbowReceived(data);

        return null;
    }

    private IRpcAction RpcActionChakram(RpcActionChakram data)
    {
        Debug.Log($"RPC Action : Chakram");

        GameManager.Instance.ChakramReceived(data);

        return null;
    }

    private IRpcAction RpcActionPlaceLandmine(RpcActionPlaceLandmine data)
    {
        Debug.Log($"RPC Action : Place Landmine");

        GameManager.Instance.PlaceLandmineReceived(data);

        return null;
    }

    private IRpcAction RpcActionDestroyLandmine(RpcActionDestroyLandmine data)
    {
        Debug.Log($"RPC Action : Destroy Landmine");

        GameManager.Instance.DestroyLandmineReceived(data);

        return null;
    }

    private IRpcAction RpcActionInvisibleAbility(RpcActionInvisibleAbility data)
    {
        Debug.Log($"RPC Action : Invisible Ability");

        GameManager.Instance.InvisibleAbilityReceived(data);

        return null;
    }

    private IRpcAction RpcActionChainChakramAbility(RpcActionChainChakramAbility data)
    {
        Debug.Log($"RPC Action : Chain Chakram Ability");

        GameManager.Instance.ChainChakramAbilityReceived(data);

        return null;
    }

    private IRpcAction RpcActionChainChakramNextTarget(RpcActionChainChakramNextTarget data)
    {
        Debug.Log($"RPC Action : Chain Chakram Next Target");

        GameManager.Instance.ChainChakramNextTargetReceived(data);

        return null;
    }

    private IRpcAction RpcActionArrowRainAbility(RpcActionArrowRainAbility data)
    {
        Debug.Log($"RPC Action : Arrow Rain Ability");

        GameManager.Instance.ArrowRainAbilityReceived(data);

        return null;
    }

    private IRpcAction RpcActionStatusEffect(RpcActionStatusEffect data)
    {
        Debug.Log($"RPC Action : Status Effect");

        GameManager.Instance.StatusEffectReceived(data);

        return null;
    }

    private IRpcAction RpcActionParkourAction(RpcActionParkourAction data)
    {
        Debug.Log($"RPC Action : Parkour Action");

        GameManager.Instance.ParkourActionReceived(data);

        return null;
    }

    private IRpcAction RpcActionJumpAction(RpcActionJumpAction data)
    {
        Debug.Log($"RPC Action : Jump Action");

        GameManager.Instance.JumpActionReceived(data);

        return null;
    }

    /// <summary>
    /// Passes the server's echoed timestamp and server tick to the ping calculator; when no
    /// PingController exists, the message is dropped. Unlike the others, this handler does not log.
    /// </summary>
    private IRpcAction RpcActionLatencyCheck(RpcActionLatencyCheck data)
    {
        // Forward to PingController
        if (PingController.Instance != null)
        {
            PingController.Instance.CalculatePing(data.timestamp, data.serverTick);
        }
        return null;
    }

    private IRpcAction RpcActionSyncServerInfo(RpcActionSyncServerInfo data)
    {
        Debug.Log($"RPC Action : Sync Server Info");
        GameManager.Instance.SyncServerInfoReceived(data);
        return null;
    }

    /// <summary>
    /// Tells GameManager about the request without passing on any field of the message.
    /// </summary>
    private IRpcAction RpcActionRequestGameOverSent(RpcActionRequestGameOver data)
    {
        Debug.Log($"RPC Action : Sync Server Info");
        GameManager.Instance.RpcActionRequestGameOver();
        return null;
    }

    #endregion

    #endregion

    #region TCP
    /// <summary>
    /// Written only inside this class: set after a successful handshake and cleared by the receive
    /// loop's exit and by TCPCleanUp.
    /// </summary>
    public bool IsTCPConnected
    {
        get => _isTCPConnected;
        private set
        {
            _isTCPConnected = value;
        }
    }

    /// <summary>
    /// Stores the address for later reconnects and starts the connect loop without awaiting it, so
    /// connection errors surface only as log messages.
    /// </summary>
    private void InitiateTCP()
    {

        _serverIP = Player.Data.ServerIP;

        _ = Task.Run(() => ConnectTCP(_serverIP));
    }

    /// <summary>
    /// Tries up to TcpMaxRetries times to connect and finish the handshake. The client sends its
    /// one-byte id and the server answers with two little-endian ids from which the request
    /// counters resume. On success it restarts UDP and starts the receive loop; every failure is
    /// logged.
    /// </summary>
    private async Task ConnectTCP(string serverIP)
    {
        var cancellationToken = cancellationTokenSource.Token;

        for (int attempt = 1; attempt <= TcpMaxRetries && !cancellationToken.IsCancellationRequested; attempt++)
        {
            try
            {
                // Create new client each attempt (old one was disposed)
                tcpClient = new TcpClient();
                // A new TcpClient is created on each attempt, because a failed attempt closes and
                // discards the previous one.
                await tcpClient.ConnectAsync(IPAddress.Parse(serverIP), TcpPort);
                // Turns off Nagle batching so small RPC frames go out at once instead of waiting
                // to be coalesced.
                tcpClient.NoDelay = true;
                tcpStream = tcpClient.GetStream();

                // Handshake: send clientId as single byte
                byte[] clientIdBytes = new byte[] { Player.Data.Client };
                await tcpStream.WriteAsync(clientIdBytes, 0, clientIdBytes.Length);

                // Read handshake response: [4 udpRequestId][4 tcpRequestId]
                byte[] resumeBuffer = new byte[8];
                // If the server closes the stream before sending all eight bytes, the method
                // closes the client and returns without another attempt and without starting a
                // receive loop.
                if (!await ReadExactAsync(tcpStream, resumeBuffer, 8))
                {
                    Debug.LogError($"[TCP] Failed to read handshake response");
                    tcpClient.Close();
                    return;
                }

                // For example, on a first connect with both counters at zero and a reply carrying
                // 500 and 20, the next UDP id sent is 501 and the next TCP id 21; on a reconnect
                // where the UDP counter already holds 612, the server's value is ignored and
                // sending resumes at 613.
                int resumeUdp = BinaryPrimitives.ReadInt32LittleEndian(resumeBuffer.AsSpan(0, 4));
                int resumeTcp = BinaryPrimitives.ReadInt32LittleEndian(resumeBuffer.AsSpan(4, 4));

                // Seed both counters on fresh connect; don't overwrite on reconnect (server's high-water already covered this session's pre-disconnect messages).
                System.Threading.Interlocked.CompareExchange(ref _udpRequestId, resumeUdp, 0);
                System.Threading.Interlocked.CompareExchange(ref _tcpRequestId, resumeTcp, 0);

                Debug.Log($"[TCP] Connected to server (resumeUdp={resumeUdp}, resumeTcp={resumeTcp})");
                IsTCPConnected = true;

                // Closes and reopens the UDP socket after every successful TCP connect, so UDP
                // restarts on a fresh local port with new receive and processing loops.
                ReInitiateUDP();

                // Started only after the handshake, so the receive loop never sees the eight-byte
                // handshake reply as a frame.
                _ = Task.Run(() => ReceiveTCPMessages());
                return; // Success — exit retry loop
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[TCP] Connection attempt {attempt}/{TcpMaxRetries} failed: {ex.Message}");
                // Drops the half-built client and stream so neither the next attempt nor the send
                // paths use them.
                try { tcpClient?.Close(); } catch { }
                tcpClient = null;
                tcpStream = null;

                // Waits only between attempts, not after the last. If cancellation happens during
                // the wait, Task.Delay throws out of the catch block and ends ConnectTCP.
                if (attempt < TcpMaxRetries)
                    await Task.Delay(TcpRetryDelayMs, cancellationToken);
            }
        }

        // Reached when every attempt has failed, or when the loop condition finds cancellation
        // already requested.
        Debug.LogError($"[TCP] All {TcpMaxRetries} connection attempts failed");
    }

    /// <summary>
    /// Atomic, so concurrent senders never get the same id; after the handshake seeds the counter
    /// with 20, the first call returns 21.
    /// </summary>
    public int GetNextTCPRequestId()
    {
        int newRequestId = Interlocked.Increment(ref _tcpRequestId);
        return newRequestId;
    }

    /// <summary>
    /// Builds AES-GCM nonce: [clientId(1)] + [requestId(4)] + [direction(1)] + [zeros(6)]
    /// Direction: 0 = Client→Server, 1 = Server→Client
    /// </summary>
    private byte[] BuildTcpNonce(byte clientId, int requestId, byte direction)
    {
        // For client 3, request 258 and direction 0, the nonce bytes are 03 02 01 00 00 00
        // followed by six zeros: the id goes in little-endian at offsets 1 to 4, and the direction
        // byte at offset 5.
        byte[] nonce = new byte[12];
        nonce[0] = clientId;
        BinaryPrimitives.WriteInt32LittleEndian(nonce.AsSpan(1, 4), requestId);
        nonce[5] = direction;
        // bytes 6-11 stay zero
        return nonce;
    }

    /// <summary>
    /// Sends an encrypted RPC message via TCP (fire-and-forget).
    /// Frame format: [4 length][1 clientId][4 requestId][1 isResponse][2 rpcType][payload][16 tag]
    /// </summary>
    private async Task RpcTcp(IRpcAction rpcMessage)
    {
        // When there is no connection the message is dropped with a warning; it is neither queued
        // nor retried.
        if (tcpStream == null || !tcpClient.Connected)
        {
            Debug.LogWarning($"[TCP] Not connected, cannot send");
            return;
        }

        // The id is taken before the write lock, so when sends overlap, frames can reach the
        // stream in a different order from their ids.
        int requestId = GetNextTCPRequestId();
        byte clientId = Player.Data.Client;

        // Serialize the RPC message
        byte[] messageBytes = MessagePackSerializer.Serialize(rpcMessage.GetType(), rpcMessage);

        // Build payload for encryption: [rpcType(2)][messageBytes]
        byte[] payload = new byte[2 + messageBytes.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(payload.AsSpan(0, 2), (ushort)rpcMessage.Type);
        System.Buffer.BlockCopy(messageBytes, 0, payload, 2, messageBytes.Length);

        // AAD = clientId only (known to both)
        byte[] aad = new byte[] { clientId };
        byte[] nonce = BuildTcpNonce(clientId, requestId, TcpDirectionClientToServer);

        // Encrypt: plaintext + 16 byte tag
        byte[] encrypted = new byte[payload.Length + 16];
        aesGcmHelper.Encrypt(payload, nonce, aad, 0, aad.Length, encrypted, 0);

        // Frame: [length(4)][clientId(1)][requestId(4)][isResponse(1)][encrypted...]
        int innerLength = 1 + 4 + 1 + encrypted.Length;  // clientId + requestId + isResponse + encrypted
        byte[] frame = new byte[4 + innerLength];
        // The length prefix counts only the bytes after it, which is what the server needs in
        // order to read exactly one frame.
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(0, 4), innerLength);
        frame[4] = clientId;
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(5, 4), requestId);
        frame[9] = 0;  // isResponse = false (this is a request)
        System.Buffer.BlockCopy(encrypted, 0, frame, 10, encrypted.Length);

        // Each sender waits before taking the write lock, so concurrent sends are delayed side by
        // side rather than one after another.
        if (artificialTcpLagMs > 0) await Task.Delay(artificialTcpLagMs);

        // The wait and the write both resume on the thread pool rather than on Unity's main
        // thread.
        await tcpWriteLock.WaitAsync().ConfigureAwait(false);
        try
        {
            await tcpStream.WriteAsync(frame, 0, frame.Length).ConfigureAwait(false);
        }
        finally
        {
            tcpWriteLock.Release();
        }
    }

    /// <summary>
    /// Sends an encrypted RPC message via TCP and awaits the decrypted response.
    /// Frame format: [4 length][1 clientId][4 requestId][1 isResponse=1][encrypted...]
    /// </summary>
    private async Task<IRpcAction> RequestTcp(IRpcAction rpcMessage)
    {
        if (tcpStream == null || !tcpClient.Connected)
        {
            Debug.LogWarning($"[TCP] Not connected, cannot send request");
            return null;
        }

        int requestId = GetNextTCPRequestId();
        byte clientId = Player.Data.Client;

        // Serialize the RPC message
        byte[] messageBytes = MessagePackSerializer.Serialize(rpcMessage.GetType(), rpcMessage);

        // Build payload for encryption: [rpcType(2)][messageBytes]
        byte[] payload = new byte[2 + messageBytes.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(payload.AsSpan(0, 2), (ushort)rpcMessage.Type);
        System.Buffer.BlockCopy(messageBytes, 0, payload, 2, messageBytes.Length);

        // AAD = clientId only (known to both)
        byte[] aad = new byte[] { clientId };
        byte[] nonce = BuildTcpNonce(clientId, requestId, TcpDirectionClientToServer);

        // Encrypt: plaintext + 16 byte tag
        byte[] encrypted = new byte[payload.Length + 16];
        aesGcmHelper.Encrypt(payload, nonce, aad, 0, aad.Length, encrypted, 0);

        // Frame: [length(4)][clientId(1)][requestId(4)][isResponse(1)][encrypted...]
        int innerLength = 1 + 4 + 1 + encrypted.Length;
        byte[] frame = new byte[4 + innerLength];
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(0, 4), innerLength);
        frame[4] = clientId;
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(5, 4), requestId);
        frame[9] = 1;  // isResponse = true (server will reply)
        System.Buffer.BlockCopy(encrypted, 0, frame, 10, encrypted.Length);

        // Register pending response BEFORE sending
        var tcs = new TaskCompletionSource<IRpcAction>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before the frame is written, so a reply that arrives before the write
        // finishes still finds its entry. RunContinuationsAsynchronously keeps the caller's
        // continuation off the receive loop's thread, so reading is not blocked by it.
        _pendingRequests[requestId] = tcs;

        if (artificialTcpLagMs > 0) await Task.Delay(artificialTcpLagMs);

        await tcpWriteLock.WaitAsync().ConfigureAwait(false);
        try
        {
            await tcpStream.WriteAsync(frame, 0, frame.Length).ConfigureAwait(false);
        }
        finally
        {
            tcpWriteLock.Release();
        }

        // There is no timeout: the await ends with the reply, or with cancellation when the
        // connection drops or is cleaned up. The finally block removes the entry whichever way it
        // ends.
        try
        {
            return await tcs.Task;
        }
        finally
        {
            _pendingRequests.TryRemove(requestId, out _);
        }
    }

    /// <summary>
    /// Receives and processes incoming TCP messages.
    /// Frame format: [4 length][1 clientId][4 requestId][1 direction][payload]
    /// Direction: 2=Response (followed by [4 originalRequestId]), otherwise a server-pushed message
    /// </summary>
    private async Task ReceiveTCPMessages()
    {
        byte[] lengthBuffer = new byte[4];
        try
        {
            while (tcpClient.Connected)
            {
                // Read length prefix (4 bytes)
                if (!await ReadExactAsync(tcpStream, lengthBuffer, 4))
                    break;

                int payloadLength = BinaryPrimitives.ReadInt32LittleEndian(lengthBuffer);
                // A prefix of zero, a negative value or more than 1,048,576 bytes (1 MiB) ends the
                // loop, because framing cannot be recovered once a length is wrong.
                if (payloadLength <= 0 || payloadLength > 1024 * 1024)
                {
                    Debug.LogWarning($"[TCP] Invalid payload length: {payloadLength}");
                    break;
                }

                // Read full payload: [clientId(1)][requestId(4)][direction(1)][encrypted...]
                byte[] payload = new byte[payloadLength];
                if (!await ReadExactAsync(tcpStream, payload, payloadLength))
                    break;

                // Parse frame header
                byte clientId = payload[0];
                int requestId = BinaryPrimitives.ReadInt32LittleEndian(payload.AsSpan(1, 4));
                byte direction = payload[5];
                int originalRequestId = 0;
                int encryptedOffset;
                // A response frame carries four more header bytes holding the id of the request it
                // answers. For example, a 64-byte response frame holds 54 encrypted bytes starting
                // at offset 10, whereas a pushed frame of the same size holds 58 starting at
                // offset 6.
                if (direction == 2)
                {
                    originalRequestId = BinaryPrimitives.ReadInt32LittleEndian(payload.AsSpan(6, 4));
                    encryptedOffset = 10;
                }
                else
                {
                    encryptedOffset = 6;
                }

                // Extract encrypted portion
                byte[] encrypted = new byte[payloadLength - encryptedOffset];
                System.Buffer.BlockCopy(payload, encryptedOffset, encrypted, 0, encrypted.Length);

                // AAD = clientId only
                byte[] aad = new byte[] { clientId };

                // Direction for nonce: always server-to-client (1) on receive
                byte[] nonce = BuildTcpNonce(clientId, requestId, TcpDirectionServerToClient);

                // Decrypt (auth failure → corrupted/tampered — discard silently)
                byte[] decrypted;
                try
                {
                    // Returns the plaintext with the 16-byte tag checked and removed: the two type
                    // bytes followed by the MessagePack body.
                    decrypted = aesGcmHelper.Decrypt(encrypted, 0, encrypted.Length, nonce, aad, 0, aad.Length);
                }
                catch (Org.BouncyCastle.Crypto.InvalidCipherTextException)
                {
                    Debug.LogWarning($"[TCP] GCM auth failed - packet corrupted or tampered");
                    // A frame that fails authentication is skipped without closing the connection;
                    // framing is still intact because its full length has already been read.
                    continue;
                }

                // A plaintext too short to hold the action type is ignored silently.
                if (decrypted.Length >= 2)
                {
                    // Extract RPC type from first 2 bytes
                    var rpcType = (RpcAction)BinaryPrimitives.ReadUInt16LittleEndian(decrypted.AsSpan(0, 2));

                    IRpcAction message = ParseRpc(decrypted, rpcType);

                    if (direction == 2)
                    {
                        // A response whose request is no longer waiting, for example one already
                        // cancelled and removed, is discarded.
                        if (_pendingRequests.TryRemove(originalRequestId, out var tcs))
                        {
                            tcs.TrySetResult(message);
                        }
                    }
                    else
                    {
                        // Server-pushed messages are queued with no endpoint and the TCP flag set,
                        // and FixedUpdate handles them like UDP traffic.
                        if (!MessagesToProcess.Writer.TryWrite((message, null, clientId, requestId, true, false)))
                        {
                            Debug.LogError($"[TCP] Error on MessagesToProcess: unable to write to channel");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Once Cleanup has cancelled the token, exceptions from the closed socket are expected
            // and are not logged.
            if (!cancellationTokenSource.IsCancellationRequested)
                Debug.LogError($"[TCP] Receive error: {ex.Message}");
        }

        Debug.Log($"[TCP] Receive loop ended");
        IsTCPConnected = false;
        try { tcpClient?.Close(); } catch { }

        // Waiting RequestTcp callers would otherwise never finish, because no reply can arrive on
        // a closed connection; cancelling makes their awaits throw instead.
        foreach (var kvp in _pendingRequests)
            kvp.Value.TrySetCanceled();
        _pendingRequests.Clear();

        // Reconnects only when the loop ended without a shutdown request, for example after a
        // server drop, a bad length or an OnDisable that closed the socket.
        if (!cancellationTokenSource.IsCancellationRequested)
        {
            Debug.Log($"[TCP] Connection lost, attempting reconnection...");
            _ = Task.Run(() => ReconnectTCP());
        }
    }

    /// <summary>
    /// Waits briefly then reconnects TCP. Called from ReceiveTCPMessages on connection loss.
    /// </summary>
    private async Task ReconnectTCP()
    {
        await Task.Delay(2000, cancellationTokenSource.Token).ConfigureAwait(false);
        if (cancellationTokenSource.IsCancellationRequested) return;
        await ConnectTCP(_serverIP);
    }

    /// <summary>
    /// Reads exactly 'count' bytes from the stream.
    /// </summary>
    private static async Task<bool> ReadExactAsync(NetworkStream stream, byte[] buffer, int count)
    {
        int offset = 0;
        while (offset < count)
        {
            int bytesRead = await stream.ReadAsync(buffer, offset, count - offset);
            if (bytesRead == 0) return false;  // Connection closed
            offset += bytesRead;
        }
        return true;
    }

    /// <summary>
    /// Cleans up TCP resources.
    /// </summary>
    private void TCPCleanUp()
    {
        IsTCPConnected = false;
        foreach (var kvp in _pendingRequests)
            kvp.Value.TrySetCanceled();
        _pendingRequests.Clear();
        try
        {
            tcpStream?.Close();
            tcpClient?.Close();
        }
        catch { }
    }

    #endregion TCP

    #region UDP
    /// <summary>
    /// Written only inside this class: raised in InitiateUDP and lowered in UDPCleanUp.
    /// </summary>
    public bool IsUDPConnected
    {
        get => _isUDPConnected;
        private set
        {
            _isUDPConnected = value;
        }
    }

    /// <summary>
    /// Each call makes a new channel and socket and starts a new pair of loops. The processing loop
    /// takes its channel's reader once at the start, so a loop from an earlier call ends when its
    /// completed channel has drained.
    /// </summary>
    private void InitiateUDP()
    {
        PacketReceivedUDP = Channel.CreateUnbounded<(byte[], IPEndPoint)>();

        // Port 0 makes the OS assign a free local port, so every call, including each
        // ReInitiateUDP, uses a different local port.
        UdpReceiverClient = new UdpClient(0);

        // Use the default server endpoint if none was set
        if (serverIPEndpoint == null)
        {
            // The server's UDP port is fixed at 7070; TCP uses the separate TcpPort.
            serverIPEndpoint = new IPEndPoint(IPAddress.Parse(Player.Data.ServerIP), 7070);
        }

        // No handshake backs this flag: it only records that a socket has been opened.
        IsUDPConnected = true;

        _ = Task.Run(() => ReceiveUDPMessages());

        _ = Task.Run(() => ProcessReceiveUDPMessages());
    }

    /// <summary>
    /// Cleans up UDP resources.
    /// </summary>
    private void UDPCleanUp()
    {
        
        // Closing the socket makes the pending ReceiveAsync throw ObjectDisposedException, and
        // that ends the receive loop. Completing the channel ends its process loop.
        IsUDPConnected = false;
        // The null checks let this run before InitiateUDP has ever been called, which happens when
        // a TCP connect triggers ReInitiateUDP.
        PacketReceivedUDP?.Writer.TryComplete();
        try
        {
            UdpReceiverClient?.Close();
        }
        catch { }
    }

    /// <summary>
    /// Runs after every successful TCP connect. The pending fragments and the completion watermark
    /// are fields, so they carry over into the new processing loop.
    /// </summary>
    public void ReInitiateUDP()
    {
        UDPCleanUp();
        InitiateUDP();
    }

    /// <summary>
    /// Generates a new request ID for sequencing.
    /// </summary>
    public int GetNextUDPRequestId()
    {
        // Atomic; after the handshake seeds 500, the first fragment series goes out with id 501,
        // and all fragments of one message share that id.
        int newRequestId = Interlocked.Increment(ref _udpRequestId);

        return newRequestId;
    }

    /// <summary>
    /// Builds AES-GCM nonce from wire header fields + direction.
    /// Nonce = first 7 bytes of UDP header + 1 direction byte + 4 zero bytes.
    /// </summary>
    private static byte[] BuildNonce(byte[] headerSource, int headerOffset, byte direction)
    {
        // For client 3, request 501 (F5 01 00 00 in little-endian), 2 packets, index 1 and
        // direction 0, the nonce is 03 F5 01 00 00 02 01 00 followed by four zeros. Because the
        // packet index is part of it, each fragment of a message gets its own nonce.
        byte[] nonce = new byte[12];
        Buffer.BlockCopy(headerSource, headerOffset, nonce, 0, 7);
        nonce[7] = direction;
        // bytes 8-11 are zero (already initialized)
        return nonce;
    }

    /// <summary>
    /// Prefixes the action type to the MessagePack body, splits the result into 1024-byte blocks
    /// and sends each block as its own 1047-byte datagram. Each datagram has a plaintext header,
    /// used as AAD, followed by the block's ciphertext and tag. Fragments are sent in index order,
    /// one after another.
    /// </summary>
    private async Task RpcUdp(IRpcAction rpcMessage)
    {
        int requestId = GetNextUDPRequestId();

        // Serialize the message using MessagePack.
        byte[] messageBytes = MessagePackSerializer.Serialize(rpcMessage.GetType(), rpcMessage);
        byte[] messageBytesWithType = new byte[2 + messageBytes.Length];

        BinaryPrimitives.WriteUInt16LittleEndian(messageBytesWithType.AsSpan(0, 2), (ushort)rpcMessage.Type);
        Buffer.BlockCopy(messageBytes, 0, messageBytesWithType, 2, messageBytes.Length);

        // Calculate the total number of fragments required.
        int totalPackets = (messageBytesWithType.Length + DataBlockSize - 1) / DataBlockSize;
        // Both the fragment count and the index travel in a single byte, so messages are capped at
        // 255 blocks, which is 261,120 bytes including the two type bytes. Larger messages are
        // logged and not sent.
        if (totalPackets > 255)
        {
            Debug.LogError($"Too many fragments: {totalPackets}. Max 255.");
            return;
        }

        byte clientId = Player.Data.Client;
        int packetIndex = 0;

        // Send each fragment.
        while (packetIndex < totalPackets)
        {
            // A fresh zero-filled array for every fragment is what makes the tail of the last
            // block zero padding rather than leftovers from the previous fragment.
            byte[] fragment = new byte[DataBlockSize];
            int offset = packetIndex * DataBlockSize;
            int fragmentLength = Math.Min(DataBlockSize, messageBytesWithType.Length - offset);
            Buffer.BlockCopy(messageBytesWithType, offset, fragment, 0, fragmentLength);

            // Build UDP payload:
            // Header (7 bytes, plaintext, used as AAD): [ClientId(1)][RequestId(4)][TotalPackets(1)][PacketIndex(1)]
            // Encrypted block (1024 bytes, zero-padded) followed by the tag (16 bytes)
            byte[] udpPayload = new byte[expectedSize];

            udpPayload[0] = clientId;
            BinaryPrimitives.WriteInt32LittleEndian(udpPayload.AsSpan(1, 4), requestId);
            udpPayload[5] = (byte)totalPackets;
            udpPayload[6] = (byte)packetIndex;

            // Built from the header just written, so the header bytes must be filled in before
            // this call.
            byte[] nonce = BuildNonce(udpPayload, 0, DirectionClientToServer);

            // Writes 1024 bytes of ciphertext and the 16-byte tag starting at offset 7, filling
            // the datagram exactly to 1047 bytes.
            aesGcmHelper.Encrypt(
                fragment,                                                          // plaintext: full block
                nonce,
                udpPayload, 0, 7,                                                  // AAD: header
                udpPayload, 7                                                      // ciphertext + tag after header
            );

            // The delay applies per fragment, so a three-fragment message with 50 ms of lag takes
            // at least 150 ms to send.
            if (artificialUdpLagMs > 0) await Task.Delay(artificialUdpLagMs);

            // Sent from the receiving socket so the server's replies come back to the port this
            // client listens on.
            await UdpReceiverClient.SendAsync(udpPayload, udpPayload.Length, serverIPEndpoint);
            packetIndex++;
        }
    }

    public async Task<IRpcAction> RequestUDP(IRpcAction rpcAction)
    {
        return null;
    }

    /// <summary>
    /// Continuously receives UDP packets and writes them to the PacketReceivedUDP channel,
    /// enabling dynamic packet size handling.
    /// </summary>
    private async Task ReceiveUDPMessages()
    {
        while (true)
        {
            try
            {
                var result = await UdpReceiverClient.ReceiveAsync();
                var messageBytes = result.Buffer;
                var remoteEP = result.RemoteEndPoint;

                // An unbounded channel rejects writes only after its writer has been completed,
                // which UDPCleanUp does just before closing the socket.
                if (!PacketReceivedUDP.Writer.TryWrite((messageBytes, remoteEP)))
                {
                    Debug.LogError("Error on ReceiveUDPMessages; unable to write to channel");
                }
            }
            catch (ObjectDisposedException)
            {
                Debug.Log("[UDP] Receive socket closed, exiting receive loop");
                break;
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[UDP] ReceiveAsync error (continuing): {ex.GetType().Name}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Processes packets received via UDP, handling fragmentation.
    /// Verifies packet size dynamically, authenticates and decrypts via AES-GCM,
    /// then writes decrypted data into reassembly buffers.
    /// </summary>
    private async Task ProcessReceiveUDPMessages()
    {
        var Reader = PacketReceivedUDP.Reader;
        // Returns false once the channel has been completed and fully drained, which ends this
        // loop after UDPCleanUp.
        while (await Reader.WaitToReadAsync())
        {
            while (Reader.TryRead(out var item))
            {
                var (MessageBytes, RemoteEndPoint) = item;

                // Verify received packet size
                if (MessageBytes.Length != expectedSize)
                {
                    Debug.LogWarning($"Invalid MessageBuffer size: {MessageBytes.Length}. Expected {expectedSize}");
                    continue;
                }

                // Read wire header fields
                byte clientId = MessageBytes[0];
                int reqId = BinaryPrimitives.ReadInt32LittleEndian(MessageBytes.AsSpan(1, 4));
                byte totalPackets = MessageBytes[5];
                byte packetIndex = MessageBytes[6];

                // Build nonce: header + direction byte (1 = server-to-client)
                byte[] nonce = BuildNonce(MessageBytes, 0, DirectionServerToClient);

                // Decrypt block: ciphertext and tag follow the 7-byte header
                byte[] decryptedBlock;
                try
                {
                    // Decrypts only the 1040-byte ciphertext and tag after the header; success
                    // returns the 1024-byte plaintext block, and any change to the header or the
                    // body fails authentication.
                    decryptedBlock = aesGcmHelper.Decrypt(
                        MessageBytes, 7, EncryptedBlockSize,       // ciphertext + tag: block from offset 7
                        nonce,
                        MessageBytes, 0, 7                         // AAD: header
                    );
                }
                catch (Org.BouncyCastle.Crypto.InvalidCipherTextException)
                {
                    Debug.LogWarning($"GCM auth failed - packet corrupted or tampered");
                    continue;
                }

                // Stale packet: drop late retransmits / dup fragments for reqIds behind the completion window.
                if (reqId <= _highestCompletedUdpReqId - FragmentWindowSize) continue;

                // Get or create reassembly buffer for this reqId
                if (!_pendingFragments.TryGetValue(reqId, out var reassembler))
                {
                    // The buffer's size comes from the total-packets byte of the first fragment
                    // seen for this id.
                    reassembler = new ReassemblyBuffer(totalPackets, DataBlockSize);
                    _pendingFragments[reqId] = reassembler;
                }

                reassembler.AddFragment(packetIndex, decryptedBlock);

                if (reassembler.IsComplete)
                {
                    // The reassembled bytes begin with the two type bytes, which ParseRpc skips,
                    // and end with the zero padding of the last block.
                    byte[] rcvdBytes = reassembler.GetFullMessage();
                    _pendingFragments.Remove(reqId);

                    // Evict stale fragments and advance completion watermark.
                    if (reqId > _highestCompletedUdpReqId)
                    {
                        _highestCompletedUdpReqId = reqId;
                        int evictBelow = reqId - FragmentWindowSize;
                        // Iterates over a copy of the keys so entries can be removed during the
                        // loop. For example, completing id 1000 evicts partial messages with ids
                        // 872 and below.
                        foreach (var staleKey in new List<int>(_pendingFragments.Keys))
                        {
                            if (staleKey <= evictBelow)
                                _pendingFragments.Remove(staleKey);
                        }
                    }

                    // Extract RPC type from first 2 bytes
                    if (rcvdBytes.Length >= 2)
                    {
                        var rpcType = (RpcAction)BinaryPrimitives.ReadUInt16LittleEndian(rcvdBytes.AsSpan(0, 2));

                        IRpcAction message = ParseRpc(rcvdBytes, rpcType);

                        // Queued with the sender's endpoint, the client id from the header and the
                        // UDP flag; a message of unknown type is queued as null and later ignored
                        // by RPC.
                        if (!MessagesToProcess.Writer.TryWrite((message, RemoteEndPoint, clientId, reqId, false, false)))
                        {
                            Debug.LogError($"Error on MessagesToProcess: unable to write to channel");
                        }
                    }
                }
            }
        }
    }

    #endregion
}
