using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using ServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test's world: the backend stand-in on a free loopback port, the match-server stand-in on its fixed
/// ports (sharing the backend's log), a fresh data folder, and the game started through the host, driven
/// with the host's typed commands.
/// </summary>
public sealed class Harness : IDisposable
{
    // Written from network threads through the synchronized writers, which lock themselves; read under the same lock.
    private readonly StringWriter serverLog = new StringWriter();
    private readonly StringWriter console = new StringWriter();
    private readonly TextWriter serverWriter, consoleWriter;
    private readonly TextWriter originalConsole = Console.Out;
    public readonly BackendServer Server;
    public readonly MatchServer MatchServer;
    public readonly string Api, Data;
    public GameHost Host;
    private HostProcess bob;

    public Harness(bool serverUp = true)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Api = $"http://127.0.0.1:{port}/api";
        Data = Directory.CreateTempSubdirectory("game-tests").FullName;
        serverWriter = TextWriter.Synchronized(serverLog);
        Server = new BackendServer(port, serverWriter);
        MatchServer = new MatchServer(Server, serverWriter);
        if (serverUp)
        {
            Server.Start();
            MatchServer.Start();
        }
        Console.SetOut(consoleWriter = TextWriter.Synchronized(console));
        Player.Data = new PlayerData();
        Player.ClearData();
        PlayerInformation.playerDataPath = Path.Combine(Data, "Player.data");
        LobbyInformation.lobbyDataPath = Path.Combine(Data, "Lobby.data");
    }

    public string Scene => SceneManager.GetActiveScene().name;
    public string ServerLog { get { lock (serverWriter) return serverLog.ToString(); } }
    public string Log { get { lock (consoleWriter) return console.ToString(); } }

    /// <summary>Starts the game as the host's start does and waits until Init has moved on.</summary>
    public void Start()
    {
        Host = new GameHost(Api, Data);
        Until(() => Scene != null && Scene != SceneList.Init);
    }

    public string Do(params string[] commands) => string.Concat(commands.Select(c => Host.Execute(c)));

    public string Show() => Host.Execute("show");

    /// <summary>Runs frames until the condition holds, failing after the timeout.</summary>
    public void Until(Func<bool> condition, double seconds = 15)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < seconds) Host.RunFor(0.05);
        Assert.True(condition(), $"timed out in scene {Scene}:\n{Show()}");
    }

    /// <summary>Waits for the scene, then one more frame for its Start calls.</summary>
    public void UntilScene(string scene)
    {
        Until(() => Scene == scene);
        Host.RunFor(0.05);
    }

    /// <summary>Clicks a button and waits for the scene it leads to.</summary>
    public void Go(string button, string scene)
    {
        Do($"click {button}");
        UntilScene(scene);
    }

    public void UntilShown(string line, double seconds = 15) => Until(() => Show().Contains(line), seconds);

    public string Otp(string email) => Regex.Matches(ServerLog, $"OTP for {Regex.Escape(email)}: (\\d{{4}})").Last().Groups[1].Value;

    /// <summary>Signs in through the Login and Verify screens and waits for Home.</summary>
    public void SignIn(string email)
    {
        if (Host == null) Start();
        Do($"type emailInputField {email}");
        Go("submitButton", SceneList.Verification);
        Do($"type verifyInputField {Otp(email)}");
        Go("verifyButton", SceneList.Home);
    }

    /// <summary>From Home, names the player and chooses the character, back on Home.</summary>
    public void ChooseCharacter(string character = "Warrior", string playerName = "Ann")
    {
        Do("click characterButton");
        UntilShown($"button button: {character}");
        Do($"type playerName {playerName}", $"click {character}");
        UntilShown($"text characterChoose: {character}");
    }

    /// <summary>
    /// From Home, with a character chosen, creates a lobby and waits for its members screen to show the leader's
    /// Start Match, which the first status reply brings.
    /// </summary>
    public void CreateLobby(string name)
    {
        Go("lobbyButton", SceneList.Lobby);
        Do($"type lobbyNameInput {name}");
        Go("createButton", SceneList.LobbyManagers);
        UntilShown("button startMatchButton: Start Match");
    }

    /// <summary>Signs in, chooses the character, starts a lobby's match and waits until this player has spawned.</summary>
    public void StartMatch(string character = "Warrior")
    {
        SignIn("ann@test.dev");
        ChooseCharacter(character);
        CreateLobby("Fun");
        Do("click startMatchButton");
        UntilScene(SceneList.PlayerMovement);
        UntilShown("player 1 TeamA");
    }

    /// <summary>
    /// Bob, a second player, as a second host: signed in and on Home. Each step waits for his screen. The harness
    /// ends his process when it is disposed, also when a step fails.
    /// </summary>
    public HostProcess SignInBob()
    {
        bob = new HostProcess(Api, Path.Combine(Data, "bob"));
        Until(() => bob.Shows("scene Login"), 30);
        bob.Send("type emailInputField bob@test.dev", "click submitButton");
        Until(() => bob.Shows("scene Verify"), 30);
        bob.Send($"type verifyInputField {Otp("bob@test.dev")}", "click verifyButton");
        Until(() => bob.Shows("scene Home"), 30);
        return bob;
    }

    /// <summary>Bob, signed in as by SignInBob, named Bob and with the Warrior chosen, on Home.</summary>
    public HostProcess SignInBobAsWarrior()
    {
        SignInBob();
        bob.Send("click characterButton");
        Until(() => bob.Shows("button button: Warrior"), 30);
        bob.Send("type playerName Bob", "click Warrior");
        Until(() => bob.Shows("text characterChoose: Warrior"), 30);
        return bob;
    }

    /// <summary>Starts a match of two: Ann here, and Bob (Warrior, team B) as a second host.</summary>
    public HostProcess StartMatchWithBob()
    {
        SignIn("ann@test.dev");
        ChooseCharacter();
        CreateLobby("Fun");
        SignInBobAsWarrior();
        bob.Send("click lobbyButton");
        Until(() => bob.Shows("scene Lobby"), 30);
        bob.Send($"type lobbyIdInput {WholeGameServerData.Lobby.LobbyId}", "click joinButton");
        UntilShown("text playerName: Bob", 30);
        Do("click startMatchButton");
        UntilScene(SceneList.PlayerMovement);
        UntilShown("player 2 TeamB (20.0, 0.0, 0.0) health 150", 30);
        return bob;
    }

    /// <summary>The position `show` lists after the first match of the pattern (a player's line, a shot's kind).</summary>
    public Vector3 Listed(string pattern)
    {
        var m = Regex.Match(Show(), $"{pattern} \\((\\S+), (\\S+), (\\S+)\\)");
        Assert.True(m.Success, $"{pattern.Trim()} not shown");
        float Number(int i) => float.Parse(m.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture);
        return new Vector3(Number(1), Number(2), Number(3));
    }

    /// <summary>A private field of the script, read as the game keeps it.</summary>
    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    /// <summary>The server stand-in's console command `push CLIENT|all NAME {json} [--udp]`.</summary>
    public void Push(string args) => Assert.StartsWith("pushed", MatchServer.Push(args));

    public void Dispose()
    {
        Console.SetOut(originalConsole);
        bob?.Dispose();
        MatchServer.Dispose();
        Server.Dispose();
    }
}

/// <summary>A second player: the host started as its own process, with its own data folder.</summary>
public sealed class HostProcess : IDisposable
{
    private readonly Process process;
    private readonly StringBuilder output = new StringBuilder();

    public HostProcess(string api, string data)
    {
        string host = typeof(GameHost).Assembly.Location;
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{host}\" --api {api} --data \"{data}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        });
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public void Send(params string[] commands)
    {
        foreach (var command in commands) process.StandardInput.WriteLine(command);
    }

    /// <summary>Asks for `show` and tells whether the output holds the text (for Harness.Until).</summary>
    public bool Shows(string text)
    {
        if (Output.Contains(text)) return true;
        Send("show");
        return false;
    }

    public void Dispose()
    {
        Send("quit");
        if (!process.WaitForExit(5000)) process.Kill();
    }
}
