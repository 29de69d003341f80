// Stand-in for the game's match server (not the real server): TCP 7071 and UDP 7070 on 127.0.0.1 for the
// matches that the backend started, with ClientBehaviour's framing, handshake and AES-GCM keys. It starts
// a match, answers LatencyCheck, echoes the players' actions (each in its own name) to their match, logs what it receives and
// pushes any message from the console. It keeps no game rules.
using System.Buffers.Binary;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Assets.Scripts.ClientNetcode;
using MessagePack;
using MessagePack.Resolvers;
using Utilities;

namespace ServerStandIn;

public sealed class MatchServer : IDisposable
{
    /// <summary>A player of a started match as this server knows it.</summary>
    sealed class Session
    {
        public Match Match;
        public MatchPlayer Player;
        public AesGcm Key;
        public bool Seen;           // something sealed with its key has arrived
        public IPEndPoint Udp;      // learnt from each datagram that authenticates
        public int TcpIn, UdpIn;    // highest request ids seen from the client
        public int TcpOut, UdpOut;  // last request ids this server sent
        public readonly Dictionary<int, ReassemblyBuffer> Fragments = new();
    }

    /// <summary>A TCP connection; bound to its session by the first frame that authenticates.</summary>
    sealed class Connection
    {
        public TcpClient Client;
        public NetworkStream Stream;
        public byte ClientId;
        public Session Bound;
    }

    sealed class MatchState
    {
        public readonly HashSet<int> Ready = new();
        public bool Started;
        public byte LandMineId;
    }

    const int UdpPort = 7070, TcpPort = 7071, BlockSize = 1024, TagSize = 16, DatagramSize = 7 + BlockSize + TagSize;
    const float GameDurationMinutes = 10;

    // The players' actions that go back to every client of their match.
    static readonly HashSet<RpcAction> Relayed = new()
    {
        RpcAction.PlayerJumpDown, RpcAction.PlayerJumpHold, RpcAction.PlayerJumpUp,
        RpcAction.LightAttackDown, RpcAction.LightAttackHold, RpcAction.LightAttackUp,
        RpcAction.HeavyAttackDown, RpcAction.HeavyAttackHold, RpcAction.HeavyAttackUp,
        RpcAction.ShieldUp, RpcAction.ShieldDown, RpcAction.WeaponSwitch, RpcAction.WeaponPurchase, RpcAction.AbilityPurchase,
        RpcAction.PrimaryAbilityDown, RpcAction.PrimaryAbilityHold, RpcAction.PrimaryAbilityUp,
        RpcAction.SecondryAbilityDown, RpcAction.SecondryAbilityHold, RpcAction.SecondryAbilityUp,
        RpcAction.Dagger, RpcAction.DualDaggers, RpcAction.Sword, RpcAction.Crossbow, RpcAction.Chakram, RpcAction.PlaceLandmine,
        RpcAction.InvisibleAbility, RpcAction.ChainChakramAbility, RpcAction.ArrowRainAbility,
        RpcAction.TowerBuy, RpcAction.MapOrderAdd, RpcAction.MapOrderRemove, RpcAction.LootCollect,
    };

    // Each message class of the game by the code its Type reports.
    static readonly Dictionary<RpcAction, Type> Classes = typeof(IRpcAction).Assembly.GetTypes()
        .Where(t => t.IsClass && !t.IsAbstract && typeof(IRpcAction).IsAssignableFrom(t))
        .ToDictionary(t => ((IRpcAction)Activator.CreateInstance(t)).Type);

    // The game's own generated resolver (internal to the game, so taken by reflection) ahead of the standard one.
    static readonly MessagePackSerializerOptions Pack = MessagePackSerializerOptions.Standard.WithResolver(CompositeResolver.Create(
        (IFormatterResolver)typeof(IRpcAction).Assembly.GetType("MessagePack.GeneratedMessagePackResolver").GetField("Instance").GetValue(null),
        StandardResolver.Instance));
    static readonly JsonSerializerOptions Json = new()
    {
        IncludeFields = true, IgnoreReadOnlyProperties = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        Converters = { new JsonStringEnumConverter() },
    };

    static readonly RpcActionSyncServerInfo ServerInfo = new()
    {
        inventory = new()
        {
            Item("Sword", 20, 2, 100), Item("Dagger", 12, 1, 80), Item("Crossbow", 15, 20, 150),
            Item("Chakram", 12, 12, 150), Item("Landmine", 40, 3, 200), Item("Shield", 0, 0, 100),
        },
        buildings = new()
        {
            Building("Tower", 0, 0, 0, 0), Building("Shop", 0, 0, 0, 0), Building("House", 0, 0, 0, 100), Building("Turret", 10, 20, 1, 0),
        },
        characters = BackendServer.Characters.Select(CharacterStats).ToList(),
    };

    readonly BackendServer backend;
    readonly TextWriter log;
    readonly object gate = new();
    readonly Stopwatch clock = Stopwatch.StartNew();
    readonly Dictionary<MatchPlayer, Session> sessions = new();
    readonly Dictionary<Match, MatchState> states = new();
    readonly List<Connection> connections = new();
    readonly TcpListener listener = new(IPAddress.Loopback, TcpPort);
    UdpClient udp;
    volatile bool disposed;

    public MatchServer(BackendServer backend, TextWriter log)
    {
        this.backend = backend;
        this.log = log;
    }

    /// <summary>The server's tick, 50 a second.</summary>
    public long ServerTick => clock.ElapsedMilliseconds / 20;

    public void Start()
    {
        udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, UdpPort));
        listener.Start();
        new Thread(AcceptLoop) { IsBackground = true, Name = "MatchServer accept" }.Start();
        new Thread(UdpLoop) { IsBackground = true, Name = "MatchServer udp" }.Start();
    }

    public void Dispose()
    {
        disposed = true;
        listener.Stop();
        udp?.Close();
        lock (gate)
        {
            foreach (var c in connections) c.Client.Close();
        }
    }

    /// <summary>
    /// The console's `push CLIENT|all NAME {json}` (NAME an RpcAction code, the JSON that code's class; over
    /// TCP, or UDP with --udp), given what follows "push". Returns what was sent, or the error.
    /// </summary>
    public string Push(string args)
    {
        string text = " " + args.Trim() + " ";
        bool overUdp = text.Contains(" --udp ");
        string[] words = text.Replace(" --udp ", " ").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2) return "usage: push CLIENT|all NAME {json} [--udp]";
        if (!Enum.TryParse(words[1], true, out RpcAction code) || !Classes.TryGetValue(code, out var type))
            return $"unknown message {words[1]}";
        IRpcAction message;
        try
        {
            message = (IRpcAction)JsonSerializer.Deserialize(words.Length > 2 ? words[2].Trim() : "{}", type, Json);
        }
        catch (JsonException e)
        {
            return $"bad JSON for {code}: {e.Message}";
        }
        if (message == null) return $"bad JSON for {code}: null";
        lock (gate)
        {
            var targets = sessions.Values.Where(s => s.Seen && (words[0] == "all" || s.Player.ClientId.ToString() == words[0])
                && (overUdp ? s.Udp != null : TcpTargets(s).Count > 0)).ToList();
            if (targets.Count == 0) return $"no connected client {words[0]}";
            foreach (var s in targets) Send(s, message, !overUdp);
            return $"pushed {code} to client {string.Join(", ", targets.Select(s => s.Player.ClientId))} over {(overUdp ? "UDP" : "TCP")}";
        }
    }

    void Log(string line)
    {
        lock (log) { log.WriteLine("match: " + line); log.Flush(); }
    }

    // The players with this client id in every started match, newest match first: only the key tells them apart.
    List<Session> Candidates(byte clientId)
    {
        var found = new List<Session>();
        foreach (var match in backend.Matches())
        {
            foreach (var player in match.Players.Where(p => p.ClientId == clientId))
            {
                if (!sessions.TryGetValue(player, out var s))
                {
                    sessions[player] = s = new Session { Match = match, Player = player, Key = new AesGcm(Encoding.UTF8.GetBytes(player.Secret), TagSize) };
                }
                found.Add(s);
            }
        }
        return found;
    }

    // The session whose key opens the sealed bytes (ciphertext and tag), with the plaintext; null when none does.
    (Session, byte[]) Open(byte clientId, byte[] nonce, ReadOnlySpan<byte> sealedBytes, ReadOnlySpan<byte> aad)
    {
        if (sealedBytes.Length < TagSize) return (null, null);
        byte[] plain = new byte[sealedBytes.Length - TagSize];
        foreach (var s in Candidates(clientId))
        {
            try
            {
                s.Key.Decrypt(nonce, sealedBytes[..^TagSize], sealedBytes[^TagSize..], plain, aad);
                s.Seen = true;
                return (s, plain);
            }
            catch (AuthenticationTagMismatchException) { }
        }
        return (null, null);
    }

    static byte[] TcpNonce(byte clientId, int requestId, byte direction)
    {
        byte[] nonce = new byte[12];
        nonce[0] = clientId;
        BinaryPrimitives.WriteInt32LittleEndian(nonce.AsSpan(1), requestId);
        nonce[5] = direction;
        return nonce;
    }

    static byte[] UdpNonce(byte[] datagram, byte direction)
    {
        byte[] nonce = new byte[12];
        Array.Copy(datagram, nonce, 7);
        nonce[7] = direction;
        return nonce;
    }

    // [uint16 code][MessagePack array of the object]
    static byte[] Plaintext(IRpcAction message)
    {
        byte[] body = MessagePackSerializer.Serialize(message.GetType(), message, Pack);
        byte[] plain = new byte[2 + body.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(plain, (ushort)message.Type);
        body.CopyTo(plain, 2);
        return plain;
    }

    void AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch (Exception e) when (e is SocketException or ObjectDisposedException or InvalidOperationException) { return; }
            client.NoDelay = true;
            new Thread(() => Serve(client)) { IsBackground = true, Name = "MatchServer tcp" }.Start();
        }
    }

    void Serve(TcpClient client)
    {
        var conn = new Connection { Client = client, Stream = client.GetStream() };
        try
        {
            int clientId = conn.Stream.ReadByte();
            if (clientId < 0) return;
            conn.ClientId = (byte)clientId;
            byte[] resume = new byte[8];
            lock (gate)
            {
                if (disposed) return;
                connections.Add(conn);
                var known = Candidates(conn.ClientId).FirstOrDefault(s => s.Seen);
                if (known != null)
                {
                    BinaryPrimitives.WriteInt32LittleEndian(resume, known.UdpIn);
                    BinaryPrimitives.WriteInt32LittleEndian(resume.AsSpan(4), known.TcpIn);
                }
            }
            conn.Stream.Write(resume);
            Log($"client {conn.ClientId} connected over TCP");
            byte[] length = new byte[4];
            while (true)
            {
                conn.Stream.ReadExactly(length);
                int size = BinaryPrimitives.ReadInt32LittleEndian(length);
                if (size < 6 + TagSize || size > 1024 * 1024) break;
                byte[] frame = new byte[size];
                conn.Stream.ReadExactly(frame);
                // [clientId][int32 reqId][flag: 1 wants a reply][ciphertext ‖ tag], AAD [clientId]
                int requestId = BinaryPrimitives.ReadInt32LittleEndian(frame.AsSpan(1));
                lock (gate)
                {
                    var (s, plain) = Open(frame[0], TcpNonce(frame[0], requestId, 0), frame.AsSpan(6), frame.AsSpan(0, 1));
                    if (s == null)
                    {
                        Log($"client {frame[0]} TCP frame {requestId}: GCM auth failed, dropped");
                        continue;
                    }
                    conn.Bound = s;
                    s.TcpIn = Math.Max(s.TcpIn, requestId);
                    Receive(s, plain, conn, frame[5] == 1 ? requestId : null);
                }
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or SocketException) { }
        finally
        {
            lock (gate) connections.Remove(conn);
            client.Close();
        }
        Log($"client {conn.ClientId} TCP closed");
    }

    void UdpLoop()
    {
        while (true)
        {
            IPEndPoint from = null;
            byte[] d;
            try { d = udp.Receive(ref from); }
            // Once disposed, a receive under way may fail with any of these (Close clears the socket).
            catch (Exception e) when (disposed || e is SocketException)
            {
                if (disposed) return;
                continue;
            }
            if (d.Length != DatagramSize) continue;
            // [clientId][int32 reqId][totalPackets][packetIndex] (the AAD), then a sealed 1024-byte block
            lock (gate)
            {
                var (s, block) = Open(d[0], UdpNonce(d, 0), d.AsSpan(7), d.AsSpan(0, 7));
                if (s == null)
                {
                    Log($"client {d[0]} datagram: GCM auth failed, dropped");
                    continue;
                }
                s.Udp = from;
                int requestId = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(1));
                s.UdpIn = Math.Max(s.UdpIn, requestId);
                if (!s.Fragments.TryGetValue(requestId, out var buffer)) s.Fragments[requestId] = buffer = new ReassemblyBuffer(d[5], BlockSize);
                buffer.AddFragment(d[6], block);
                if (!buffer.IsComplete) continue;
                s.Fragments.Remove(requestId);
                Receive(s, buffer.GetFullMessage(), null, null);
            }
        }
    }

    // Handles one message from a session: conn is its TCP connection, or null for UDP; replyTo the request id
    // of a flag-1 frame, which is answered with direction 2.
    void Receive(Session s, byte[] plain, Connection conn, int? replyTo)
    {
        string from = $"client {s.Player.ClientId} {(conn != null ? "tcp" : "udp")}";
        var code = (RpcAction)BinaryPrimitives.ReadUInt16LittleEndian(plain);
        if (!Classes.TryGetValue(code, out var type))
        {
            Log($"{from}: unknown message code {(ushort)code}");
            return;
        }
        IRpcAction message;
        try
        {
            message = (IRpcAction)MessagePackSerializer.Deserialize(type, plain.AsMemory(2), Pack);
        }
        catch (MessagePackSerializationException e)
        {
            Log($"{from}: {code} does not deserialize: {e.Message}");
            return;
        }
        Log($"{from}: {code} {JsonSerializer.Serialize(message, type, Json)}");

        if (!states.TryGetValue(s.Match, out var state)) states[s.Match] = state = new MatchState();
        IRpcAction answer = message;
        switch (code)
        {
            case RpcAction.SendPing:
                Send(s, ServerInfo, true);
                break;
            case RpcAction.Ready:
                state.Ready.Add(s.Player.ClientId);
                if (!state.Started && s.Match.Players.All(p => state.Ready.Contains(p.ClientId)))
                {
                    state.Started = true;
                    StartGame(s.Match);
                }
                break;
            case RpcAction.LatencyCheck:
                answer = new RpcActionLatencyCheck { timestamp = ((RpcActionLatencyCheck)message).timestamp, serverTick = ServerTick };
                if (replyTo == null) Send(s, answer, conn != null);
                break;
            default:
                if (!Relayed.Contains(code)) break;
                // A client speaks for its own player only: what it sends in another's name (the weapons' follow-ups
                // to another player's echoed attack) is not passed on.
                if (type.GetField("clientId")?.GetValue(message) is object id && Convert.ToInt32(id) != s.Player.ClientId) break;
                if (message is RpcActionPlaceLandmine mine) mine.landMineClientId = state.LandMineId = (byte)(state.LandMineId % 255 + 1);
                // The client leaves an order's reward to the server: a damage bonus for a minute.
                if (message is RpcActionMapOrderAdd order) order.reward ??= new RpcActionRewardAdd { clientId = order.orderGiverClient, rewardType = RewardType.Damage, rewardValue = 10, rewardDurationTick = 3000 };
                foreach (var other in sessions.Values.Where(o => o.Match == s.Match && o.Seen)) Send(other, message, conn != null);
                break;
        }
        if (replyTo != null) Write(conn, Frame(s, answer, replyTo));
    }

    // Sends every client of the match a StartGame for every player: team A on x = -20, team B on x = +20, each
    // facing the other; towers 10 further out; Cheif for a team's first player, General for the second, then Soldier.
    void StartGame(Match match)
    {
        long gameOverTick = ServerTick + (long)(GameDurationMinutes * 3000);
        var starts = new List<RpcActionGameStart>();
        foreach (var team in match.Players.GroupBy(p => p.Team))
        {
            float x = team.Key == "A" ? -20 : 20;
            float half = (team.Key == "A" ? 90 : -90) * MathF.PI / 360;
            var rotation = new SerializableQuaternion { w = MathF.Cos(half), y = MathF.Sin(half) };
            int i = 0;
            foreach (var p in team)
            {
                starts.Add(new RpcActionGameStart
                {
                    clientId = (byte)p.ClientId,
                    towerType = i == 0 ? TowerType.Cheif : i == 1 ? TowerType.General : TowerType.Soldier,
                    playerPosition = new SerializableVector3 { x = x, z = i * 8 },
                    towerPosition = new SerializableVector3 { x = x * 1.5f, z = i * 8 },
                    playerRotation = rotation,
                    towerRotation = rotation,
                    gameOverTick = gameOverTick,
                    gameDurationMinutes = GameDurationMinutes,
                });
                i++;
            }
        }
        Log($"match {match.GameId} starts, game over at tick {gameOverTick}");
        foreach (var s in sessions.Values.Where(s => s.Match == match && s.Seen))
        {
            foreach (var start in starts) Send(s, start, true);
        }
    }

    void Send(Session s, IRpcAction message, bool overTcp)
    {
        if (!overTcp)
        {
            SendUdp(s, message);
            return;
        }
        var targets = TcpTargets(s);
        if (targets.Count == 0) return;
        byte[] frame = Frame(s, message, null);
        foreach (var c in targets) Write(c, frame);
    }

    // The connection the session's frames came on; before its first frame, every connection that gave its client id.
    List<Connection> TcpTargets(Session s)
    {
        var bound = connections.Where(c => c.Bound == s).ToList();
        return bound.Count > 0 ? bound : connections.Where(c => c.Bound == null && c.ClientId == s.Player.ClientId).ToList();
    }

    // [int32 L][clientId][int32 srvReqId][dir 1 push | 2 reply][int32 original reqId, replies only][ciphertext ‖ tag]
    byte[] Frame(Session s, IRpcAction message, int? replyTo)
    {
        byte clientId = (byte)s.Player.ClientId;
        byte[] plain = Plaintext(message);
        int header = replyTo == null ? 6 : 10;
        byte[] frame = new byte[4 + header + plain.Length + TagSize];
        int requestId = ++s.TcpOut;
        BinaryPrimitives.WriteInt32LittleEndian(frame, frame.Length - 4);
        frame[4] = clientId;
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(5), requestId);
        frame[9] = replyTo == null ? (byte)1 : (byte)2;
        if (replyTo != null) BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(10), replyTo.Value);
        s.Key.Encrypt(TcpNonce(clientId, requestId, 1), plain, frame.AsSpan(4 + header, plain.Length), frame.AsSpan(frame.Length - TagSize), new[] { clientId });
        return frame;
    }

    static void Write(Connection c, byte[] frame)
    {
        try
        {
            lock (c) c.Stream.Write(frame);
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException) { }
    }

    // Cuts the message into 1024-byte blocks (the last zero-padded), one 1047-byte datagram each.
    void SendUdp(Session s, IRpcAction message)
    {
        if (s.Udp == null) return;
        byte[] plain = Plaintext(message);
        int total = (plain.Length + BlockSize - 1) / BlockSize;
        int requestId = ++s.UdpOut;
        for (int i = 0; i < total; i++)
        {
            byte[] block = new byte[BlockSize];
            Array.Copy(plain, i * BlockSize, block, 0, Math.Min(BlockSize, plain.Length - i * BlockSize));
            byte[] d = new byte[DatagramSize];
            d[0] = (byte)s.Player.ClientId;
            BinaryPrimitives.WriteInt32LittleEndian(d.AsSpan(1), requestId);
            d[5] = (byte)total;
            d[6] = (byte)i;
            s.Key.Encrypt(UdpNonce(d, 1), block, d.AsSpan(7, BlockSize), d.AsSpan(7 + BlockSize), d.AsSpan(0, 7));
            try { udp.Send(d, d.Length, s.Udp); }
            catch (Exception e) when (e is SocketException or ObjectDisposedException) { }
        }
    }

    static RpcInventoryItem Item(string name, int attack, int range, int purchaseCost) => new()
    {
        id = name.ToLowerInvariant(), name = name, attack = attack, range = range, purchaseCost = purchaseCost, isActive = true, abilities = new(),
    };

    static RpcBuildingItem Building(string name, float attack, float bulletSpeed, float fireRate, int storage) => new()
    {
        id = name.ToLowerInvariant(), name = name, health = 100, attack = attack, bulletSpeed = bulletSpeed, fireRate = fireRate,
        storage = storage, level = 1, isActive = true,
    };

    // From the backend's character table, as entity/character/allActive serves it.
    static RpcCharacterStats CharacterStats(object character)
    {
        var c = JsonSerializer.SerializeToElement(character);
        var m = c.GetProperty("movement");
        return new RpcCharacterStats
        {
            id = c.GetProperty("_id").GetString(), health = c.GetProperty("health").GetSingle(),
            walkSpeed = m.GetProperty("walkSpeed").GetSingle(), strafeSpeed = m.GetProperty("strafeSpeed").GetSingle(),
            sprintSpeed = m.GetProperty("sprintSpeed").GetSingle(), acceleration = m.GetProperty("acceleration").GetSingle(),
            deceleration = m.GetProperty("deceleration").GetSingle(), rotationSpeed = m.GetProperty("rotationSpeed").GetSingle(),
            jumpHeight = m.GetProperty("jumpHeight").GetSingle(), attackType = c.GetProperty("attackType").GetString(),
        };
    }
}
