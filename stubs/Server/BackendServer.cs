// Stand-in for the game's backend server (not the real server): HTTP listener, sign-in, profile and characters.
using System.Buffers.Text;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ServerStandIn;

public sealed partial class BackendServer : IDisposable
{
    sealed class User
    {
        public string Id, Email, ProfileId, Otp;
        public string Name = "", CharacterId = "";
    }

    record Reply(int Status, object Body);

    const string WarriorId = "64a1c0de0000000000000001";
    const string RangerId = "64a1c0de0000000000000002";
    const string ThrowerId = "64a1c0de0000000000000003";
    static readonly string[] ActiveCharacterIds = { WarriorId, RangerId };
    internal static readonly object[] Characters =
    {
        Character(WarriorId, "Warrior", "melee", true, "Sword", 150, 20, 2, 5, 8),
        Character(RangerId, "Ranger", "range", true, "Crossbow", 100, 15, 20, 6, 9),
        Character(ThrowerId, "Thrower", "throw", false, "Chakram", 110, 12, 12, 6, 9),
    };

    readonly int port;
    readonly TextWriter log;
    readonly HttpListener listener = new();
    readonly object gate = new();
    readonly byte[] jwtKey = RandomNumberGenerator.GetBytes(32);
    readonly Dictionary<string, User> usersByEmail = new();
    readonly Dictionary<string, User> usersById = new();
    readonly Dictionary<string, string> issuedTokens = new(); // access token -> userId
    readonly Dictionary<string, (bool Auth, Func<User, Dictionary<string, JsonElement>, Reply> Handle)> routes;

    public BackendServer(int port, TextWriter log)
    {
        this.port = port;
        this.log = log;
        routes = new()
        {
            ["POST auth/user/login"] = (false, (u, b) => Login(b)),
            ["POST auth/user/verifyOtp"] = (false, (u, b) => VerifyOtp(b)),
            ["GET game/userProfile"] = (true, (u, b) => Profile(u)),
            ["GET entity/character/allActive"] = (false, (u, b) => new Reply(200, Characters)),
            ["POST game/chooseCharacter"] = (true, ChooseCharacter),
            ["POST game/lobby/createLobby"] = (true, CreateLobby),
            ["POST game/lobby/joinLobby"] = (true, JoinLobby),
            ["POST game/lobby/getLobbyStatus"] = (true, GetLobbyStatus),
            ["POST game/lobby/startMatch"] = (true, StartMatch),
            ["POST game/lobby/leaveLobby"] = (true, LeaveLobby),
            ["POST game/matchmaking/findAMatch"] = (true, (u, b) => FindAMatch(u)),
            ["POST game/matchmaking/getStatus"] = (true, (u, b) => GetQueueStatus(u)),
            ["POST game/matchmaking/cancelSearch"] = (true, (u, b) => CancelSearch(u)),
        };
    }

    public void Start()
    {
        listener.Prefixes.Add($"http://127.0.0.1:{port}/api/");
        listener.Start();
        new Thread(AcceptLoop) { IsBackground = true, Name = "BackendServer accept" }.Start();
    }

    public void Dispose()
    {
        try { listener.Stop(); listener.Close(); }
        catch (ObjectDisposedException) { }
    }

    void AcceptLoop()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException) { return; }
            ThreadPool.QueueUserWorkItem(_ => Serve(context));
        }
    }

    void Serve(HttpListenerContext context)
    {
        var request = context.Request;
        string path = request.Url.AbsolutePath;
        Reply reply;
        try
        {
            string route = request.HttpMethod + " " + path.Substring("/api/".Length).Trim('/');
            string header = request.Headers["Authorization"] ?? "";
            string token = header.StartsWith("Bearer ") ? header.Substring("Bearer ".Length).Trim() : "";
            reply = Handle(route, token, ReadBody(request));
        }
        catch (Exception e)
        {
            Log($"error: {e.Message}");
            reply = new Reply(500, new { message = "Internal error" });
        }
        try
        {
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(reply.Body);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
        catch (Exception e) when (e is HttpListenerException or IOException or ObjectDisposedException) { }
        Log($"{request.HttpMethod} {path} -> {reply.Status}");
    }

    Reply Handle(string route, string token, Dictionary<string, JsonElement> body)
    {
        if (!routes.TryGetValue(route, out var entry)) return new Reply(404, new { message = "Not found" });
        lock (gate)
        {
            User user = entry.Auth ? Authenticate(token) : null;
            if (entry.Auth && user == null) return new Reply(401, new { message = "Unauthorized" });
            return entry.Handle(user, body);
        }
    }

    static Dictionary<string, JsonElement> ReadBody(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        string text = reader.ReadToEnd();
        if (string.IsNullOrWhiteSpace(text)) return new();
        try { return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(text) ?? new(); }
        catch (JsonException) { return new(); }
    }

    // A string field of the body, or "" when missing or not a string.
    static string Str(Dictionary<string, JsonElement> body, string key) =>
        body.TryGetValue(key, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : "";

    static Reply Ok(object body) => new(200, body);

    static string Hex24() => RandomNumberGenerator.GetHexString(24, lowercase: true);

    void Log(string line)
    {
        lock (log) { log.WriteLine(line); log.Flush(); }
    }

    Reply Login(Dictionary<string, JsonElement> body)
    {
        string email = Str(body, "email");
        if (string.IsNullOrWhiteSpace(email)) return new Reply(400, new { message = "Email required" });
        if (!usersByEmail.TryGetValue(email, out var user))
        {
            user = new User { Id = Hex24(), Email = email, ProfileId = Hex24() };
            usersByEmail[email] = user;
            usersById[user.Id] = user;
        }
        user.Otp = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
        Log($"OTP for {email}: {user.Otp}");
        return Ok(new { message = "OTP sent" });
    }

    Reply VerifyOtp(Dictionary<string, JsonElement> body)
    {
        if (!usersByEmail.TryGetValue(Str(body, "email"), out var user) || user.Otp == null || Str(body, "otp") != user.Otp)
            return new Reply(400, new { message = "Invalid OTP" });
        user.Otp = null;
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        string header = Base64Url.EncodeToString("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"u8);
        string payload = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(
            new { userId = user.Id, sub = user.Id, email = user.Email, iat = now, exp = now + 3600 }));
        string accessToken = $"{header}.{payload}.{Sign(header + "." + payload)}";
        issuedTokens[accessToken] = user.Id;
        return Ok(new { accessToken, refreshToken = RandomNumberGenerator.GetHexString(64, lowercase: true) });
    }

    string Sign(string data) => Base64Url.EncodeToString(HMACSHA256.HashData(jwtKey, Encoding.ASCII.GetBytes(data)));

    User Authenticate(string token)
    {
        string[] parts = token.Split('.');
        if (parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2]) return null;
        return issuedTokens.TryGetValue(token, out string userId) ? usersById[userId] : null;
    }

    Reply Profile(User user) =>
        Ok(new { profile = new { _id = user.ProfileId, characterId = user.CharacterId, userId = user.Id, name = user.Name } });

    Reply ChooseCharacter(User user, Dictionary<string, JsonElement> body)
    {
        string id = Str(body, "id"), name = Str(body, "name");
        if (!ActiveCharacterIds.Contains(id)) return new Reply(400, new { message = "Unknown character" });
        user.CharacterId = id;
        if (name != "") user.Name = name;
        return Ok(new { message = "Character chosen" });
    }

    static object Character(string id, string name, string attackType, bool isActive, string weapon,
        int health, int attackDamage, int attackRange, int walkSpeed, int sprintSpeed) => new
    {
        _id = id, name, attackType, isActive, health, maxHealth = health, attackDamage, attackRange, level = 1, weapon,
        movement = new
        {
            walkSpeed, sprintSpeed, strafeSpeed = walkSpeed - 1, acceleration = 10, deceleration = 10,
            rotationSpeed = 720, jumpHeight = 2, moveSpeed = walkSpeed,
        },
    };
}
