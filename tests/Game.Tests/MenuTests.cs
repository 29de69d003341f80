using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void Home_ShowsTheCharacter_SetsTheFrameRate_AndNavigates()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        // Before any character is chosen, the Home label still shows its placeholder text.
        Assert.Contains("text characterChoose: Choose Character", game.Show());

        // Option index 3 of the frame-rate dropdown is expected to set Application.targetFrameRate
        // to 120.
        game.Do("choose fpsDropDown 3");
        Assert.Equal(120, Application.targetFrameRate);

        game.Do("click OpenSettings");
        // A tenth of a second of frames lets the Settings load attempt run and log its failure
        // before the log is read.
        game.Host.RunFor(0.1);
        Assert.Contains("Scene 'Settings' couldn't be loaded", game.Log);
        game.Go("lobbyButton", SceneList.Lobby);
        game.Go("OpenHome", SceneList.Home);
        // Going Home, then Lobby, then Home again must not leave a second UIManager behind;
        // Assert.Single fails on a duplicate.
        Assert.Single(Engine.Objects, o => o.name == "UIManager");
        game.Go("logoutButton", SceneList.Login);
    }

    [Fact]
    public void Characters_ListTheActiveOnes_AndTheChosenOneIsKeptWithTheProfileName()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.Do("click characterButton");
        game.UntilShown("button button: Ranger");
        string shown = game.Show();
        // A new profile starts with a generated name of "Player_" followed by four digits.
        Assert.Matches("input playerName: Player_\\d{4}", shown);
        Assert.Contains("button button: Warrior", shown);
        // Only active characters are listed, so the Thrower must not appear.
        Assert.DoesNotContain("Thrower", shown);

        game.Do("type playerName Ann", "click Warrior");
        game.UntilShown("text characterChoose: Warrior");
        // Choosing the Warrior stores its details in Player.Data, here its melee attack type.
        Assert.Equal("melee", Player.Data.CharacterDetail.attackType);

        game.Do("click characterButton");
        // Reopening the screen shows the name typed earlier, kept with the profile.
        game.UntilShown("input playerName: Ann");
        game.Go("backButton", SceneList.Home);
    }

    [Fact]
    public void Characters_AFailedChoice_ShowsTheFailure()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.Do("click characterButton");
        game.UntilShown("button button: Warrior");
        // Disposing the backend after the list has loaded makes the choose request fail.
        game.Server.Dispose();
        game.Do("click Warrior");
        game.UntilShown("text statusText (red): Failed to choose character");
        // The failed choice leaves CharacterDetail null, as it was before the click.
        Assert.Null(Player.Data.CharacterDetail);
    }

    [Fact]
    public void Lobby_CreateNeedsACharacterAndAName_ThenOpensTheMembers()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.Go("lobbyButton", SceneList.Lobby);
        game.Do("type lobbyNameInput Fun");
        // Without a character, Create sends the player to the character screen instead of creating
        // a lobby.
        game.Go("createButton", SceneList.CharacterScene);

        game.Go("backButton", SceneList.Home);
        game.ChooseCharacter();
        game.Go("lobbyButton", SceneList.Lobby);
        // A blank name is rejected on the spot, with no request and no scene change.
        game.Do("type lobbyNameInput  ", "click createButton");
        Assert.Contains("text messageText (red): Please enter lobby name.", game.Show());
        // The quotes are typed as part of the name, and the final assertion checks that they
        // survive the round trip through Lobby.data.
        game.Do("type lobbyNameInput \"Fun\"");
        game.Go("createButton", SceneList.LobbyManagers);
        // The lobby id that the server returns is all digits.
        Assert.Matches("^\\d+$", WholeGameServerData.Lobby.LobbyId);
        Assert.Equal("\"Fun\"", LobbyInformation.Load().LobbyName);
    }

    [Fact]
    public void Lobby_CreateStopsAfterThreeFailures_UntilFiveSecondsPass()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.ChooseCharacter();
        game.Go("lobbyButton", SceneList.Lobby);
        game.Server.Dispose();
        game.Do("type lobbyNameInput Fun");
        // Each of three clicks gets half a second to fail against the missing backend; the fourth
        // click then shows the busy message instead of sending.
        for (int i = 0; i < 3; i++)
        {
            game.Do("click createButton");
            game.Host.RunFor(0.5);
        }
        game.Do("click createButton");
        Assert.Contains("text messageText: Server busy. Reconnecting...", game.Show());

        // After five seconds the limit lifts, and the next click tries again.
        game.Host.RunFor(5);
        game.Do("click createButton");
        Assert.Contains("text messageText: Creating lobby...", game.Show());
    }

    [Fact]
    public void Lobby_JoinChecksTheId_AndShowsTheServersMessage()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.Go("lobbyButton", SceneList.Lobby);
        // Empty and non-numeric ids are rejected before any request, while 123 passes both checks
        // and brings back the server's not-found message.
        game.Do("click joinButton");
        Assert.Contains("text messageText (red): Please enter a lobby ID!", game.Show());
        game.Do("type lobbyIdInput abc", "click joinButton");
        Assert.Contains("text messageText (red): Lobby ID must be a number!", game.Show());
        game.Do("type lobbyIdInput 123", "click joinButton");
        game.UntilShown("text messageText (red): Lobby not found");
    }

    [Fact]
    public void LobbyMembers_ShowTheLeader_Refresh_AndLeave()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.ChooseCharacter();
        game.CreateLobby("Fun");
        game.UntilShown("text statusText: 1 players in lobby");
        string shown = game.Show();
        Assert.Contains("text lobbyNameText: Lobby: Fun", shown);
        Assert.Contains("text playerName: Ann", shown);
        Assert.Contains("text leader: Leader", shown);
        Assert.Contains("button startMatchButton: Start Match", shown);
        Assert.Contains("button searchButton: Search", shown);

        game.Do("click refreshButton");
        Assert.Contains("text statusText (blue): Refreshing lobby...", game.Show());
        game.UntilShown("text statusText: 1 players in lobby");

        game.Go("leaveLobbyButton", SceneList.Home);
    }

    [Fact]
    public void LobbyMembers_AFailedStart_CanBeTriedAgain()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.ChooseCharacter();
        game.CreateLobby("Fun");
        game.Server.Dispose();
        game.Do("click startMatchButton");
        // The button is disabled while the start request runs.
        Assert.Contains("button startMatchButton: Start Match (not interactable)", game.Show());
        // The trailing newline matches the line only without the "(not interactable)" suffix, so
        // this waits until the failure enables the button again.
        game.UntilShown("button startMatchButton: Start Match\n");
        Assert.Contains("text statusText (red): Connection error", game.Show());
    }

    [Fact]
    public void Queue_SearchesForAMatch_CancelReturnsHome_AndAFormedMatchStartsTheGame()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.ChooseCharacter();
        game.Go("startMatchButton", SceneList.Queue);
        game.UntilShown("In queue... Searching for match");
        // Cancelling from the queue returns Home, and the second search, alone in the queue, goes
        // straight on to the match scene.
        game.Go("cancelButton", SceneList.Home);

        game.Go("startMatchButton", SceneList.Queue);
        game.UntilScene(SceneList.PlayerMovement);
        Assert.NotEmpty(Player.Data.GameId);
        // In a queued match, the player id equals the user id and this player is client 1.
        Assert.Equal(Player.Data.UserId, Player.Data.PlayerId);
        Assert.Equal(1, Player.Data.Client);
    }

    [Fact]
    public void TwoPlayers_StartingMatchFromHome_MeetInOneMatch_OnTeamsAAndB()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.ChooseCharacter();
        // Bob signs in as a separate process before Ann queues, so the two searches meet.
        var bob = game.SignInBobAsWarrior();
        game.Go("startMatchButton", SceneList.Queue);
        bob.Send("click startMatchButton");

        game.UntilScene(SceneList.PlayerMovement);
        game.UntilShown("player 2 TeamB (20.0, 0.0, 0.0) health 150", 30);
        // Each host sees the other: Ann sees Bob as client 2 on team B at x 20, and Bob sees Ann
        // as client 1 on team A at x -20.
        game.Until(() => bob.Shows("player 1 TeamA (-20.0, 0.0, 0.0) health 150"), 30);
        // A second in, the timer counts from the server's tick (NetcodeTests.Match_...).
        game.Host.RunFor(1);
        string shown = game.Show();
        Assert.Contains("player 1 TeamA (-20.0, 0.0, 0.0) health 150", shown);
        Assert.Contains("tower 2 Cheif TeamB", shown);
        // Ten minutes less about a second; 09:5 followed by a digit matches 09:50 to 09:59.
        Assert.Matches("text gameOverTimer: Game Over in: 09:5\\d", shown);
        Assert.Contains("client 2 tcp: Ready", game.ServerLog);
        Assert.DoesNotContain("NullReferenceException", game.Log);
    }

    [Fact]
    public void TwoPlayers_MeetInALobby_AndBothLeaveForTheMatch()
    {
        using var game = new Harness();
        game.SignIn("ann@test.dev");
        game.ChooseCharacter();
        game.CreateLobby("Fun");

        var bob = game.SignInBob();
        bob.Send("click lobbyButton");
        game.Until(() => bob.Shows("scene Lobby"), 30);
        bob.Send($"type lobbyIdInput {WholeGameServerData.Lobby.LobbyId}", "click joinButton");
        // Bob never sets a name here, because SignInBob is used and not SignInBobAsWarrior, so
        // Ann's list shows him by his email.
        game.Until(() => bob.Shows("text playerName: Ann"));
        game.UntilShown("text playerName: bob@test.dev");

        game.Do("click startMatchButton");
        game.Until(() => game.Log.Contains("Game transition - GameID"));
        game.UntilScene(SceneList.PlayerMovement);
        game.Until(() => bob.Shows("scene PlayerMovement"));
        // The match start fills in the loopback server address, a 32-character secret key, client
        // 1 for Ann and a salt.
        Assert.Equal("127.0.0.1", Player.Data.ServerIP);
        Assert.Equal(32, Player.Data.SecretKey.Length);
        Assert.Equal(1, Player.Data.Client);
        Assert.NotEmpty(Player.Data.SaltKey);
    }
}
