using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Weapons, shield, abilities, shop and inventory, driven through the host and the match server stand-in's push. Player 1
/// is the Warrior (Sword equipped; slots 1-5 Sword, Dagger, Crossbow, Chakram, Landmine; abilities Invisibility and
/// Chakram Chain) unless a test chooses the Ranger (ability 1 Arrow Rain).
/// </summary>
public class WeaponTests
{
    [Fact]
    public void WeaponSwitch_KeysAndTheWheel_SendIt_AndTheEchoEquipsTheSlot()
    {
        using var game = new Harness();
        game.StartMatch();
        Assert.True(Active("Sword"));

        game.Do("key Alpha2 tap");
        game.Until(() => Switched("Dagger"));
        Assert.False(Active("Sword"));
        Assert.Equal((int)global::WeaponType.Dagger, WeaponType());
        game.Do("axis Mouse ScrollWheel 0.1");
        // After a finished switch the next one still shows the old weapon while it is put away.
        game.Until(() => Harness.Field<bool>(Me().GetWeaponManager(), "isSwitching"));
        Assert.True(Active("Dagger"));
        game.Until(() => Switched("Crossbow"));
        Assert.False(Active("Dagger"));
        Assert.Equal((int)global::WeaponType.Crossbow, WeaponType());
        game.Do("axis Mouse ScrollWheel -0.1");
        game.Until(() => Switched("Dagger"));
        Assert.False(Active("Crossbow"));
        Assert.Equal(new[] { "1", "2", "1" }, Sent(game, "udp: WeaponSwitch", "currentWeapon"));
    }

    [Fact]
    public void Attacks_SendDownHoldAndUp_AndTheEchoRunsTheEquippedWeapon()
    {
        using var game = new Harness();
        game.StartMatch();

        // The sword swings its hitbox on the echo of the release, and sends Sword, whose echo sets the combo step.
        game.Do("key Mouse0 down", "wait 0.1", "key Mouse0 up");
        game.Until(() => game.ServerLog.Contains("client 1 udp: Sword {\"clientId\":1,\"weaponType\":\"Sword\""));
        Assert.True(Harness.Field<bool>(Child("Sword").GetComponentInChildren<MeleeHitbox>(), "active"));
        foreach (var phase in new[] { "LightAttackDown", "LightAttackHold", "LightAttackUp" }) Assert.Contains($"client 1 udp: {phase} ", game.ServerLog);
        game.Until(() => AnimatorParameter(Me().GetComponent<Animator>(), "ComboStep") != null);
        game.Do("key Mouse1 down", "wait 0.1", "key Mouse1 up");
        game.Until(() => game.ServerLog.Contains("client 1 udp: HeavyAttackUp "));
        foreach (var phase in new[] { "HeavyAttackDown", "HeavyAttackHold" }) Assert.Contains($"client 1 udp: {phase} ", game.ServerLog);

        // The dagger strikes and sends Dagger.
        game.Do("key Alpha2 tap");
        game.Until(() => Switched("Dagger"));
        game.Do("key Mouse0 tap");
        game.Until(() => game.ServerLog.Contains("client 1 udp: Dagger {\"clientId\":1,\"weaponType\":\"Dagger\"}"));
        Assert.True(Harness.Field<bool>(Child("Dagger").GetComponentInChildren<MeleeHitbox>(), "active"));
        // Its heavy attack strikes with the dagger in the other hand.
        game.Do("key Mouse1 tap");
        game.Until(() => Regex.Matches(game.ServerLog, "client 1 udp: Dagger ").Count == 2);
        Assert.True(Harness.Field<bool>(Child("OffHandDagger").GetComponentInChildren<MeleeHitbox>(), "active"));

        // The crossbow aims where the camera looks (turned a quarter to +x) while held and on release sends its shot,
        // whose echo spawns the bolt along the sent direction.
        game.Do("axis Mouse X 90", "key Alpha3 tap");
        game.Until(() => Switched("Crossbow"));
        game.Do("key Mouse0 down");
        game.Until(() => Me().GetMovementController().IsAiming && Child("arrow").activeSelf);
        game.Do("key Mouse0 up");
        game.Until(() => Named("CrossbowProjectile(Clone)") != null);
        Assert.False(Child("arrow").activeSelf);
        AssertFliesAlong(game, Named("CrossbowProjectile(Clone)"), Shot(game, "Crossbow"));
        Assert.True(Shot(game, "Crossbow").direction.x > 0.99f, $"{Shot(game, "Crossbow").direction}");

        // The chakram likewise.
        game.Do("key Alpha4 tap");
        game.Until(() => Switched("Chakram"));
        game.Do("key Mouse0 tap");
        game.Until(() => Named("ChakramProjectile(Clone)") != null);
        AssertFliesAlong(game, Named("ChakramProjectile(Clone)"), Shot(game, "Chakram"));

        // The landmine is placed by the echo of PlaceLandmine; the server's DestroyLandmine shows BOOM there and removes it.
        game.Do("key Alpha5 tap");
        game.Until(() => Switched("Landmine"));
        game.Do("key Mouse0 tap");
        game.Until(() => Named("Landmine(Clone)") != null);
        Vector3 spot = Named("Landmine(Clone)").transform.position;
        Assert.Equal(Shot(game, "PlaceLandmine").position, spot);
        Assert.InRange((spot - Me().transform.position).magnitude, 0f, 6f);
        Assert.True((game.Listed("\nLandmine") - spot).magnitude < 0.1f, game.Show());
        game.Push("1 DestroyLandmine {\"clientId\":1,\"landMineClientId\":1,\"weaponType\":\"Landmine\"}");
        game.UntilShown("text text: BOOM");
        Assert.Equal(spot, Named("FloatingText(Clone)").transform.position);
        Assert.Null(Named("Landmine(Clone)"));
    }

    [Fact]
    public void Attacks_OnAndroid_TheTouchButtonsSendThem()
    {
        using var game = new Harness();
        game.StartMatch();
        var platform = Application.platform;
        Application.platform = RuntimePlatform.Android;
        try
        {
            game.Do("press LightAttack", "press HeavyAttack");
            game.Until(() => game.ServerLog.Contains("client 1 udp: Sword ") && game.ServerLog.Contains("client 1 udp: HeavyAttackUp "));
            foreach (var phase in new[] { "LightAttackDown", "LightAttackUp", "HeavyAttackDown" }) Assert.Contains($"client 1 udp: {phase} ", game.ServerLog);
            // A tap whose down and up come in one frame leaves no hold behind.
            var light = AndroidInputSystem.Instance.LightAttack;
            light.OnPointerDown(null);
            light.OnPointerUp(null);
            game.Host.RunFor(0.1);
            Assert.False(light.IsHold);
        }
        finally
        {
            Application.platform = platform;
        }
    }

    [Fact]
    public void Shield_TabSendsUpAndDown_AndTheEchoShowsAndHidesIt()
    {
        using var game = new Harness();
        game.StartMatch();
        var animator = Me().GetComponent<Animator>();
        game.Do("key Tab down");
        game.Until(() => Active("Shield") && animator.GetBool("ShieldUp"));
        Assert.Equal(1f, animator.GetLayerWeight(animator.GetLayerIndex("Shield")));
        game.Do("key Tab up");
        game.Until(() => !Active("Shield") && !animator.GetBool("ShieldUp"));
        Assert.Equal(0f, animator.GetLayerWeight(animator.GetLayerIndex("Shield")));
        Assert.Contains("client 1 udp: ShieldUp {\"clientId\":1}", game.ServerLog);
        Assert.Contains("client 1 udp: ShieldDown {\"clientId\":1}", game.ServerLog);
    }

    [Fact]
    public void Abilities_QAndE_OnlyOncePurchased_Invisibility_AndTheChainChakram()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Do("key Q tap", "key E tap", "wait 0.3");
        Assert.DoesNotContain("Ability", game.ServerLog);

        game.Push("1 AbilityPurchase {\"clientId\":1,\"ability\":0}");
        game.Push("1 AbilityPurchase {\"clientId\":1,\"ability\":1}");
        game.Until(() => Me().GetAbilityManager().GetAbilities().All(a => a.isPurchased));

        // Invisibility hides every renderer of the player for its time (5 s).
        var body = Me().GetComponentInChildren<SkinnedMeshRenderer>();
        game.Do("key Q tap");
        Assert.True(Me().GetComponent<Animator>().GetBool("Ability Down"), "the secondary leaves the primary's animation");
        game.Until(() => !body.enabled);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        Assert.All(Me().GetComponentsInChildren<Renderer>(true), r => Assert.False(r.enabled));
        foreach (var phase in new[] { "PrimaryAbilityDown", "PrimaryAbilityHold", "PrimaryAbilityUp" }) Assert.Contains($"client 1 udp: {phase} ", game.ServerLog);
        Assert.Contains("client 1 udp: InvisibleAbility {\"clientId\":1,\"ability\":0}", game.ServerLog);
        game.Until(() => body.enabled, 8);
        Assert.InRange(clock.Elapsed.TotalSeconds, 4.5, 6);

        // The chain chakram is thrown on release; while it flies E throws no other; the server's hit list chains it and it is gone.
        game.Do("key E tap");
        game.Until(() => Named("AbilityChakramProjectile(Clone)") != null);
        AssertFliesAlong(game, Named("AbilityChakramProjectile(Clone)"), Shot(game, "ChainChakramAbility"));
        game.Do("key E tap", "wait 0.3");
        Assert.Single(Regex.Matches(game.ServerLog, "ChainChakramAbility "));
        var chakram = Named("AbilityChakramProjectile(Clone)").transform;
        game.Push("1 ChainChakramNextTarget {\"clientId\":1,\"ability\":1,\"allTargetsHitClientIds\":[1]}");
        game.Until(() => chakram.GetComponent<Rigidbody>().isKinematic);
        float away = (chakram.position - Me().transform.position).magnitude;
        game.Host.RunFor(0.1);
        Assert.True((chakram.position - Me().transform.position).magnitude < away - 2f, $"{away} to {(chakram.position - Me().transform.position).magnitude}");
        game.Until(() => Named("AbilityChakramProjectile(Clone)") == null, 2);
        game.Do("key E tap");
        game.Until(() => Regex.Matches(game.ServerLog, "ChainChakramAbility ").Count == 2);
    }

    [Fact]
    public void ArrowRain_EAimsTheBow_AndOnReleaseSendsTheShot_WhoseEchoSpawnsTheArrow()
    {
        using var game = new Harness();
        game.StartMatch("Ranger");
        game.Push("1 AbilityPurchase {\"clientId\":1,\"ability\":1}");
        game.Until(() => Me().GetAbilityManager().GetAbilities()[1].isPurchased);
        game.Do("key E down");
        game.Until(() => Active("Bow") && Active("Arrow") && Me().GetMovementController().IsAiming);
        game.Do("key E up");
        game.Until(() => Named("ArrowRainProjectile(Clone)") != null);
        AssertFliesAlong(game, Named("ArrowRainProjectile(Clone)"), Shot(game, "ArrowRainAbility"));
        Assert.False(Active("Bow") || Me().GetMovementController().IsAiming);
        foreach (var phase in new[] { "SecondryAbilityDown", "SecondryAbilityHold", "SecondryAbilityUp" }) Assert.Contains($"client 1 udp: {phase} ", game.ServerLog);
    }

    [Fact]
    public void Shop_AtAShopTower_FOpensACardForEach_AndBuyWithSpiritForThePrice_IsSentAndMarkedByTheEcho()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 TowerSpawn {\"clientId\":1,\"towerType\":\"Shop\",\"position\":{\"x\":-20,\"y\":0,\"z\":0},\"rotation\":{\"w\":1}}");
        game.UntilShown("tower 1 Shop");
        game.Do("wait 0.1", "key F tap");
        game.UntilShown("text weaponName: Chakram Chain");
        Assert.Equal("Sword Purchased, Dagger Buy, Crossbow Buy, Chakram Buy, Landmine Buy, Shield Buy, Invisibility Buy, Chakram Chain Buy", Cards(game.Show()));
        Assert.Contains("text weaponDamage: 15", game.Show());

        // The price (Crossbow 150, Invisibility 150) has to be met: with less spirit nothing is sent.
        game.Push("1 PlayerSpirit {\"clientId\":1,\"spirit\":149} --udp");
        game.UntilShown("text spiritText: 149");
        game.Do("click Crossbow/buyButton", "click Invisibility/buyButton", "wait 0.3");
        Assert.DoesNotContain("Purchase", game.ServerLog);

        game.Push("1 PlayerSpirit {\"clientId\":1,\"spirit\":150} --udp");
        game.UntilShown("text spiritText: 150");
        game.Do("click Crossbow/buyButton", "click Invisibility/buyButton");
        game.Until(() => Cards(game.Show()) == "Sword Purchased, Dagger Buy, Crossbow Purchased, Chakram Buy, Landmine Buy, Shield Buy, Invisibility Purchased, Chakram Chain Buy");
        Assert.Contains("client 1 tcp: WeaponPurchase {\"clientId\":1,\"weaponType\":\"Crossbow\"}", game.ServerLog);
        Assert.Contains("client 1 tcp: AbilityPurchase {\"clientId\":1,\"ability\":0}", game.ServerLog);
    }

    [Fact]
    public void Inventory_IListsThePurchasedWeaponsAndShield_EquipSwitches_AndLeaveAsksBeforeRequestingGameOver()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 WeaponPurchase {\"clientId\":1,\"weaponType\":\"Dagger\"}");
        game.Push("1 WeaponPurchase {\"clientId\":1,\"weaponType\":\"Shield\"}");
        game.Until(() => Me().GetWeaponManager().Shield().IsPurchased());
        game.Do("key I tap");
        game.UntilShown("text weaponName: Shield");
        Assert.Equal("Sword Unequip, Dagger Equip, Shield Equip", Cards(game.Show(), "equipButton"));

        game.Do("click Dagger/equipButton");
        game.Until(() => Cards(game.Show(), "equipButton") == "Sword Equip, Dagger Unequip, Shield Equip");
        Assert.True(Switched("Dagger"));
        game.Do("click Dagger/equipButton");
        game.Until(() => Cards(game.Show(), "equipButton") == "Sword Unequip, Dagger Equip, Shield Equip");
        Assert.Equal(new[] { "1", "0" }, Sent(game, "udp: WeaponSwitch", "currentWeapon"));

        game.Do("click leaveButton");
        game.UntilShown("text title: Game Over?");
        Assert.Contains("button yesButton: Yes", game.Show());
        game.Do("click noButton");
        game.Until(() => !game.Show().Contains("Game Over?"));
        Assert.DoesNotContain("RequestGameOver", game.ServerLog);
        game.Do("click leaveButton", "click yesButton");
        game.Until(() => game.ServerLog.Contains("client 1 tcp: RequestGameOver {\"clientId\":1}") && !game.Show().Contains("Game Over?"));
    }

    /// <summary>Each shown card's name and the label of its button, in order.</summary>
    private static string Cards(string shown, string button = "buyButton") =>
        string.Join(", ", Regex.Matches(shown, $"text weaponName: (.*)\n(?:.*\n)*?button {button}: (.*)").Select(m => $"{m.Groups[1].Value} {m.Groups[2].Value}"));

    private static PlayerController Me() => GameManager.Instance.GetCurrentPlayer();

    private static GameObject Named(string name) => Engine.Objects.FirstOrDefault(o => o.name == name);

    /// <summary>The player's child object of that name, shown or not.</summary>
    private static GameObject Child(string name) => Me().GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

    /// <summary>Whether the player's child object of that name (a weapon) is shown.</summary>
    private static bool Active(string child) => Child(child).activeSelf;

    /// <summary>Whether a weapon switch has run to its end with this weapon shown.</summary>
    private static bool Switched(string weapon) => Active(weapon) && !Harness.Field<bool>(Me().GetWeaponManager(), "isSwitching");

    /// <summary>The player's animator parameter "Weapon Type".</summary>
    private static int WeaponType() => (int)(AnimatorParameter(Me().GetComponent<Animator>(), "Weapon Type") ?? 0);

    private static object AnimatorParameter(Animator animator, string name)
    {
        var parameters = Harness.Field<System.Collections.Generic.Dictionary<int, object>>(animator, "parameters");
        return parameters.TryGetValue(Animator.StringToHash(name), out var value) ? value : null;
    }

    /// <summary>The values of one field in every message of this kind that the server received from client 1.</summary>
    private static string[] Sent(Harness game, string message, string field) =>
        Regex.Matches(game.ServerLog, $"client 1 {message} (.*)").Select(m => Regex.Match(m.Groups[1].Value, $"\"{field}\":\"?([^,\"}}]*)").Groups[1].Value).ToArray();

    /// <summary>The sent position and direction of the last shot of this kind.</summary>
    private static (Vector3 position, Vector3 direction) Shot(Harness game, string message)
    {
        var json = System.Text.Json.JsonDocument.Parse(Regex.Matches(game.ServerLog, $"client 1 \\w+: {message} (.*)").Last().Groups[1].Value).RootElement;
        Vector3 V(string name) => new Vector3(json.GetProperty(name).GetProperty("x").GetSingle(), json.GetProperty(name).GetProperty("y").GetSingle(), json.GetProperty(name).GetProperty("z").GetSingle());
        return (V("position"), V("direction"));
    }

    /// <summary>The projectile flies along the sent direction, and `show` lists it, moving.</summary>
    private static void AssertFliesAlong(Harness game, GameObject projectile, (Vector3 position, Vector3 direction) shot)
    {
        Vector3 velocity = projectile.GetComponent<Rigidbody>().linearVelocity;
        Assert.True(velocity.magnitude > 1f, $"velocity {velocity}");
        Assert.True(Along(velocity, shot.direction), $"velocity {velocity}, direction {shot.direction}");
        Vector3 flown = projectile.transform.position - shot.position;
        Assert.True(flown.magnitude < 0.01f || Along(flown, shot.direction), $"at {projectile.transform.position}, sent from {shot.position}");
        string kind = projectile.name.Replace("(Clone)", "");
        Vector3 listed = game.Listed($"\n{kind}");
        game.Host.RunFor(0.1);
        Assert.True((game.Listed($"\n{kind}") - listed).magnitude > 0.5f, $"{kind} stays at {listed}");
    }

    // Within about 3 degrees: bolts and arrows fall under gravity from the moment they are spawned.
    private static bool Along(Vector3 a, Vector3 b) => (a.normalized - b.normalized).magnitude < 0.05f;
}
