/*
 * Tests the local player's movement, camera, jumps, parkour, bars, status effects, death, respawn
 * and removal in a one-player match, plus another player's placement in a match with Bob. Each
 * test starts with StartMatch or StartMatchWithBob, then presses keys and moves mouse axes through
 * host commands and pushes server messages with Harness.Push. Positions are read back through
 * Position, which parses the player's line in the `show` listing. Input that the game sends is
 * checked by matching client lines in the server log, and player 1 spawns at (-20, 0, 0), the
 * point that most assertions measure from.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    [Fact]
    public void Move_KeysMoveThePlayer_SendPlayerMoveEachTick_AndTheServerCorrectsIt()
    {
        using var game = new Harness();
        game.StartMatch();
        // Half a second of W walks more than a unit along +z, with x staying at -20.
        game.Do("key W down", "wait 0.5", "key W up");
        Vector3 walked = Position(game, 1);
        Assert.True(walked.z > 1f && walked.x == -20f, $"W moves along +z: {walked}");
        Assert.Matches("client 1 udp: PlayerMove \\{\"clientId\":1,\"vertical\":1,\"horizontal\":0,.*\"sprint\":false", game.ServerLog);

        game.Do("key LeftShift down", "key D down", "wait 0.5", "key D up", "key LeftShift up");
        Vector3 sprinted = Position(game, 1);
        Assert.True(sprinted.x > walked.x + 1f && sprinted.z >= walked.z, $"D moves along +x: {sprinted}");
        Assert.Matches("client 1 udp: PlayerMove \\{\"clientId\":1,\"vertical\":0,\"horizontal\":1,.*\"sprint\":true", game.ServerLog);
        // PlayerMove lines are counted across one second of frames; between 40 and 60 new lines
        // means about one input per tick at roughly 50 ticks a second.
        int moves = Regex.Matches(game.ServerLog, "client 1 udp: PlayerMove ").Count;
        game.Host.RunFor(1);
        Assert.InRange(Regex.Matches(game.ServerLog, "client 1 udp: PlayerMove ").Count - moves, 40, 60);

        // Standing still, the server's position for the last input it processed is taken.
        game.Push($"1 AbsolutePlayerTransform {{\"clientId\":1,\"position\":{{\"x\":-1000,\"y\":0,\"z\":1000}},\"lastProcessedInputTick\":{PingController.Instance.CurrentTick}}}");
        game.UntilShown("player 1 TeamA (-10.0, 0.0, 10.0)");
        // Within the tolerance of what was predicted for an input sent after that correction, it is not.
        game.Host.RunFor(0.2);
        string sent = Regex.Matches(game.ServerLog, "client 1 udp: PlayerMove .*\"tick\":(\\d+)").Last().Groups[1].Value;
        // -1008 becomes -10.08, only 0.08 off the predicted -10, so the listing stays at -10.0.
        game.Push($"1 AbsolutePlayerTransform {{\"clientId\":1,\"position\":{{\"x\":-1008,\"y\":0,\"z\":1000}},\"lastProcessedInputTick\":{sent}}}");
        game.Host.RunFor(0.3);
        Assert.Contains("player 1 TeamA (-10.0, 0.0, 10.0)", game.Show());
    }

    [Fact]
    public void Turn_TheMouseTurnsTheCamera_AndWWalksAndAimsThatWay()
    {
        using var game = new Harness();
        game.StartMatch();
        // Mouse X 90 turns the camera a quarter turn, so W walks along +x; Mouse Y -20 comes out
        // as an aim pitch of +20.
        game.Do("axis Mouse X 90", "axis Mouse Y -20", "key W down", "wait 0.5", "key W up");
        Vector3 walked = Position(game, 1);
        Assert.True(walked.x > -19f && System.Math.Abs(walked.z) < 0.01f, $"W moves along +x: {walked}");
        var move = System.Text.Json.JsonDocument.Parse(Regex.Matches(game.ServerLog, "client 1 udp: PlayerMove (\\{\"clientId\":1,\"vertical\":1,.*)").Last().Groups[1].Value).RootElement;
        Assert.Equal(90f, move.GetProperty("aimYaw").GetSingle(), 0.01f);
        Assert.Equal(20f, move.GetProperty("aimPitch").GetSingle(), 0.01f);
        // The sent rotation carries only y and w of a yaw quaternion; rebuilt from those two
        // values, its yaw is 90.
        Assert.Equal(90f, new Quaternion(0f, move.GetProperty("rotation").GetProperty("y").GetSingle(), 0f, move.GetProperty("rotation").GetProperty("w").GetSingle()).eulerAngles.y, 0.1f);
    }

    [Fact]
    public void Jump_SpaceSendsDownHoldAndUp_AndTheServersJumpActionJumpsAndLands()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Do("key Space down", "wait 0.1", "key Space up", "wait 0.1");
        game.Until(() => game.ServerLog.Contains("client 1 udp: PlayerJumpUp {\"clientId\":1}"));
        Assert.Contains("client 1 udp: PlayerJumpDown {\"clientId\":1}", game.ServerLog);
        Assert.Contains("client 1 udp: PlayerJumpHold {\"clientId\":1}", game.ServerLog);
        // Space alone sends its down, hold and up messages but leaves the player on the ground
        // until the server answers.
        Assert.Equal(0f, Position(game, 1).y);

        game.Push("1 JumpAction {\"clientId\":1}");
        // The server's JumpAction lifts the player above half a unit within a second, and it lands
        // back at 0 on the spawn point.
        game.Until(() => Position(game, 1).y > 0.5f, 1);
        game.Until(() => Position(game, 1).y == 0f, 3);
        Assert.Equal(new Vector3(-20f, 0f, 0f), Position(game, 1));
        // Gravity acts once a frame (1.5 times while rising), so a jump of jumpHeight 2 rises over 1; the first one
        // above loses height to the long frame that first runs its code.
        game.Push("1 JumpAction {\"clientId\":1}");
        game.Until(() => Position(game, 1).y >= 1f, 1);
        game.Until(() => Position(game, 1).y == 0f, 3);

        // After standing a second, a player the server puts in the air falls from rest.
        game.Host.RunFor(1);
        game.Push($"1 AbsolutePlayerTransform {{\"clientId\":1,\"position\":{{\"x\":-1000,\"y\":500,\"z\":0}},\"lastProcessedInputTick\":{PingController.Instance.CurrentTick}}}");
        // y 500 is 5 units up; once x reads -10 the correction has landed, and y must still be
        // above 4 of the 5 units.
        game.Until(() => Position(game, 1).x == -10f, 1);
        Assert.True(Position(game, 1).y > 4f, $"{Position(game, 1)}");
    }

    [Fact]
    public void Parkour_RunsTheAction_HoldingTheMoveMeanwhile_AndLeavesThePlayerAtItsPosition()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 ParkourAction {\"clientId\":1,\"actionType\":\"VaultFence\",\"position\":{\"x\":-20,\"y\":0,\"z\":3}}");
        // ParkourAction first turns the player to face +z, toward its target at z 3.
        game.Until(() => GameManager.Instance.GetPlayer(1).transform.forward.z > 0.9999f, 5);
        game.Do("key W down", "wait 0.5");
        // W held during the action does not move the player.
        Assert.Equal(new Vector3(-20f, 0f, 0f), Position(game, 1));
        game.Do("key W up");
        // When the action ends, the player stands at the action's position.
        game.UntilShown("player 1 TeamA (-20.0, 0.0, 3.0)", 1);
    }

    [Fact]
    public void HealthAndSpirit_SetTheBars_FlashOnDamage_AndSetTheSpiritText()
    {
        using var game = new Harness();
        game.StartMatch();
        // The body's first material is watched because it turns red on damage and returns to its
        // color within a second.
        var body = GameManager.Instance.GetPlayer(1).GetComponentInChildren<SkinnedMeshRenderer>().materials[0];
        Color color = body.color;
        game.Push("1 PlayerHealth {\"clientId\":1,\"health\":75,\"healthType\":\"Damage\"}");
        game.UntilShown("player 1 TeamA (-20.0, 0.0, 0.0) health 75");
        // The main bar covers 100 health: 75 fills it to 0.75 and leaves the extra bar empty.
        Assert.Equal(0.75f, Bar("healthBar"));
        Assert.Equal(0f, Bar("extraHealthBar"));
        Assert.Equal(Color.red, body.color);
        game.Until(() => body.color == color, 1);

        game.Push("1 PlayerHealth {\"clientId\":1,\"health\":130,\"healthType\":\"Heal\"}");
        game.UntilShown("health 130");
        Assert.Equal(1f, Bar("healthBar"));
        // 130 fills the main bar and puts the 30 above 100 into the extra bar as 0.3.
        Assert.Equal(0.3f, Bar("extraHealthBar"), 3);
        // A heal does not flash the body.
        Assert.Equal(color, body.color);

        game.Push("1 PlayerSpirit {\"clientId\":1,\"spirit\":70}");
        game.UntilShown("text spiritText: 70");
    }

    [Fact]
    public void StatusEffects_StunAndFreezeStopMovingAndAttacking_ForTheirTime_AndImpactKnocksBack()
    {
        using var game = new Harness();
        game.StartMatch();
        foreach (var effect in new[] { "Stun", "Freeze" })
        {
            game.Push($"1 StatusEffect {{\"clientId\":1,\"effectType\":\"{effect}\",\"duration\":1}}");
            game.UntilShown($"text statusEffectText: {effect}!");
            Assert.Contains($"text text: {effect}", game.Show());
            Vector3 held = Position(game, 1);
            // Light attacks are counted before the effect so that only the click made after it
            // ends is expected to add one.
            int attacks = Regex.Matches(game.ServerLog, "client 1 \\w+: LightAttackDown").Count;
            game.Do("key W down", "key Mouse0 tap", "wait 0.4");
            // For the first 0.4 seconds of the one-second effect, W and a click change nothing.
            Assert.Equal(held, Position(game, 1));
            game.Until(() => Position(game, 1).z > held.z + 0.5f, 1.5);
            game.Do("key W up", "key Mouse0 tap", "wait 0.6");
            Assert.DoesNotContain("statusEffectText", game.Show());
            // Exactly one new LightAttackDown shows that the click during the effect was dropped.
            Assert.Equal(attacks + 1, Regex.Matches(game.ServerLog, "client 1 \\w+: LightAttackDown").Count);
        }

        Vector3 before = Position(game, 1);
        game.Push("1 StatusEffect {\"clientId\":1,\"effectType\":\"Impact\",\"hitDir\":{\"x\":-3,\"y\":0,\"z\":0},\"impactForce\":20,\"duration\":0.5}");
        game.UntilShown("text statusEffectText: Impact!");
        game.Host.RunFor(1);
        Vector3 after = Position(game, 1);
        // hitDir x -3 with force 20 for half a second pushes the player between 1.5 and 2.5 units
        // along -x, with z unchanged.
        Assert.InRange(before.x - after.x, 1.5f, 2.5f);
        Assert.Equal(before.z, after.z);
    }

    [Fact]
    public void StatusEffect_ASecondOneWhileOneRuns_IsIgnored()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 StatusEffect {\"clientId\":1,\"effectType\":\"Stun\",\"duration\":1.5}");
        game.UntilShown("text statusEffectText: Stun!");
        var clock = Stopwatch.StartNew();
        game.Do("key W down", "wait 0.5");
        game.Push("1 StatusEffect {\"clientId\":1,\"effectType\":\"Stun\",\"duration\":5}");
        game.Until(() => Position(game, 1).z > 0.5f, 3);
        // Movement resumes when the first 1.5-second stun ends, between 1.3 and 2.5 seconds after
        // it was shown, not after the 5-second one.
        Assert.InRange(clock.Elapsed.TotalSeconds, 1.3, 2.5);
    }

    [Fact]
    public void DeathAndRespawn_HideThePlayerWithACountdown_ThenBringItBackMoving()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 PlayerDead {\"clientId\":1,\"duration\":150}");
        game.UntilShown("player 1 TeamA (-20.0, 0.0, 0.0) health 150 dead");
        // A dead player's object is deactivated, but its line stays in the listing marked dead.
        Assert.False(GameManager.Instance.GetPlayer(1).gameObject.activeSelf);
        game.UntilShown("text timerText: 00:03", 1);
        Assert.NotNull(GameObject.Find("PlayerDestroyVfx(Clone)"));
        game.UntilShown("text timerText: 00:02", 2);

        game.Push("1 PlayerRespawn {\"clientId\":1}");
        // The trailing newline matches the line only once it no longer ends with "dead".
        game.UntilShown("player 1 TeamA (-20.0, 0.0, 0.0) health 150\n");
        Assert.DoesNotContain("timerText", game.Show());
        game.Do("key W down", "wait 0.5", "key W up");
        Assert.True(Position(game, 1).z > 1f);
    }

    [Fact]
    public void StatusEffect_OnADeadPlayer_IsIgnored()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 PlayerDead {\"clientId\":1,\"duration\":500}");
        game.UntilShown("dead");
        game.Push("1 StatusEffect {\"clientId\":1,\"effectType\":\"Stun\",\"duration\":5}");
        game.Host.RunFor(0.5);
        // A Stun pushed while the player is dead shows nowhere on screen.
        Assert.DoesNotContain("Stun", game.Show());
    }

    [Fact]
    public void Removed_ThisPlayer_ShowsItsGameOver_AndStopsTheTimer()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 PlayerRemove {\"looserPlayer\":1}");
        game.UntilShown("text individualText: You are out");
        game.Host.RunFor(1.1);
        string shown = game.Show();
        // After 1.1 seconds the timer reads plain "Game Over", and player 1 is gone from the
        // listing.
        Assert.Contains("text gameOverTimer: Game Over\n", shown);
        Assert.DoesNotContain("player 1", shown);
    }

    [Fact]
    public void AnotherPlayer_IsPlacedByTheServer_AndRemoved()
    {
        using var game = new Harness();
        game.StartMatchWithBob();

        // rotationYaw 9000 becomes 90 degrees, the same hundredfold scale that turns 1000 and 500
        // into 10 and 5.
        game.Push("1 AbsolutePlayerTransform {\"clientId\":2,\"position\":{\"x\":1000,\"y\":0,\"z\":500},\"rotationYaw\":9000}");
        game.UntilShown("player 2 TeamB (10.0, 0.0, 5.0)");
        Assert.Equal(90f, GameManager.Instance.GetPlayer(2).transform.eulerAngles.y, 1);

        game.Push("1 PlayerRemove {\"looserPlayer\":2}");
        game.Until(() => !game.Show().Contains("player 2"));
        string shown = game.Show();
        Assert.Contains("player 1 TeamA", shown);
        Assert.Matches("text gameOverTimer: Game Over in: \\d\\d:\\d\\d", shown);
        // Removing another player keeps player 1 and the running countdown, and does not show this
        // player's out message.
        Assert.DoesNotContain("You are out", shown);
    }

    /// <summary>
    /// Matches "player N" followed by any team word and reads the coordinates that come after it.
    /// </summary>
    private static Vector3 Position(Harness game, int clientId) => game.Listed($"player {clientId} \\w+");

    /// <summary>
    /// The fill amount of the named UI image.
    /// </summary>
    private static float Bar(string name) => GameObject.Find(name).GetComponent<Image>().fillAmount;
}
