/*
 * Covers sign-in from the login scene to the character scene. Each test builds its own Harness in
 * a using declaration, so it is disposed when the test ends. Tests drive the screens with text
 * commands through Do and Go, wait for rendered output with UntilShown, and read what the server
 * received through ServerLog and Otp.
 */
using System.Text;
using UnityEngine;
using Xunit;

public class SignInTests
{
    [Fact]
    public void Start_OpensLogin_AndWithASavedSession_LoadsItAndOpensCharacters()
    {
        using var game = new Harness();
        game.Start();
        Assert.Equal(SceneList.Login, game.Scene);

        Player.Data.UserId = "saved-user";
        PlayerInformation.Save();
        // Clearing Player.Data in memory means the second Start can only find "saved-user" by
        // loading what Save stored.
        Player.Data = new PlayerData();
        game.Start();
        Assert.Equal(SceneList.CharacterScene, game.Scene);
        Assert.Equal("saved-user", Player.Data.UserId);
    }

    [Fact]
    public void Login_RejectsAnEmailWithoutAt_AndSendsNothing()
    {
        using var game = new Harness();
        game.Start();
        game.Do("type emailInputField nobody.test.dev", "click submitButton");
        // The run gives a request time to go out, so the ServerLog check means nothing was sent,
        // not that it was not sent yet.
        game.Host.RunFor(0.3);
        Assert.Contains("text errorText (red): Please enter valid email", game.Show());
        Assert.DoesNotContain("login", game.ServerLog);
    }

    [Fact]
    public void Login_SendsTheCode_AndOpensVerify()
    {
        using var game = new Harness();
        game.Start();
        game.Do("type emailInputField ann@test.dev");
        game.Go("submitButton", SceneList.Verification);
        Assert.Equal("ann@test.dev", Player.Data.Email);
        Assert.Matches("^\\d{4}$", game.Otp("ann@test.dev"));
    }

    [Fact]
    public void Login_WithTheServerUnreachable_ShowsTheRequestErrorInRed()
    {
        using var game = new Harness(serverUp: false);
        game.Start();
        game.Do("type emailInputField ann@test.dev", "click submitButton");
        game.UntilShown("text errorText (red): Error: Cannot connect to destination host");
        Assert.Equal(SceneList.Login, game.Scene);
    }

    [Fact]
    public void Verify_SignsIn_TakingTheUserIdFromABase64UrlToken()
    {
        using var game = new Harness();
        // Five '~' in a row make the token's payload hold a base64url '-'.
        game.SignIn("tilde~~~~~@test.dev");
        string payload = Player.Data.AccessToken.Split('.')[1];
        Assert.Contains('-', payload);
        // Base64url back to standard base64: '-' and '_' map to '+' and '/', and padding rounds up
        // to a multiple of four. A 10-character payload becomes (10 + 3) / 4 * 4 = 12 characters,
        // with two '=' signs.
        string json = Encoding.UTF8.GetString(Convert.FromBase64String(payload.Replace('-', '+').Replace('_', '/').PadRight((payload.Length + 3) / 4 * 4, '=')));
        Assert.Contains($"\"userId\":\"{Player.Data.UserId}\"", json);
        Assert.NotEmpty(Player.Data.RefreshToken);
        Assert.Equal(Player.Data.UserId, PlayerInformation.Load().UserId);
    }

    [Fact]
    public void Verify_RejectsShortAndWrongCodes_AndBackReturnsToLogin()
    {
        using var game = new Harness();
        game.Start();
        game.Do("type emailInputField ann@test.dev");
        game.Go("submitButton", SceneList.Verification);

        game.Do("type verifyInputField 12", "click verifyButton");
        Assert.Contains("text errorText (red): Enter 4-digit OTP", game.Show());

        // Picks a code that surely differs from the issued one: 2222 when the issued code is 1111,
        // otherwise 1111.
        string wrong = game.Otp("ann@test.dev") == "1111" ? "2222" : "1111";
        game.Do($"type verifyInputField {wrong}", "click verifyButton");
        game.UntilShown("text errorText (red): Error: HTTP/1.1 400 Bad Request");
        Assert.Null(Player.Data.AccessToken);

        game.Go("backButton", SceneList.Login);
    }
}
