/*
 * Tests tower behaviour in a running match by pushing server messages and reading back the state
 * the game renders. Each test starts a match, with Bob as a second client where needed. It sends
 * messages through Push as a target, a message name and a JSON body, and it sends keys and clicks
 * through Do. It then waits with UntilShown or Until before comparing the text from Show. Requests
 * the client made are checked in ServerLog, where each line names the client and the transport
 * used.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The match's towers, turrets, loot, bounties, rewards, map orders, minimap and game over, driven through the host
/// and the match server stand-in's push. Player 1 (team A, Cheif) spawns at (-20, 0, 0), its tower at (-30, 0, 0).
/// </summary>
public class TowerTests
{
    [Fact]
    public void TowerSpawn_PlacesACheifTower_OrAnEmptySiteForAPresentPlayer()
    {
        using var game = new Harness();
        game.StartMatch();
        // Tower 9 has a real type and is placed even though client 9 is no player. Tower 7 is an
        // Empty site for a client that is not in the match, so it never appears.
        game.Push("1 TowerSpawn {\"clientId\":9,\"towerType\":\"Cheif\",\"position\":{\"x\":0,\"y\":0,\"z\":20},\"rotation\":{\"w\":1}}");
        game.Push("1 TowerSpawn {\"clientId\":7,\"towerType\":\"Empty\",\"position\":{\"x\":10,\"y\":0,\"z\":20},\"rotation\":{\"w\":1}}");
        game.Push("1 TowerSpawn {\"clientId\":1,\"towerType\":\"Empty\",\"position\":{\"x\":-20,\"y\":0,\"z\":20},\"rotation\":{\"w\":1}}");
        // Tower 1 is pushed last, so once it shows the Show text is read for all three.
        game.UntilShown("tower 1 Empty TeamA (-20.0, 0.0, 20.0)");
        string shown = game.Show();
        Assert.Contains("tower 9 Cheif TeamA (0.0, 0.0, 20.0) health 100", shown);
        Assert.DoesNotContain("tower 7", shown);
    }

    [Fact]
    public void TowerHealth_SetsTheTowersBar_AndDamageTintsItForAMoment()
    {
        using var game = new Harness();
        game.StartMatch();
        var tower = GameManager.Instance.GetTowers()[1];
        var model = tower.GetComponentInChildren<MeshRenderer>();
        // The health bar is the Image two levels down under the object named healthUI.
        var bar = GameObject.Find("healthUI").transform.GetChild(0).GetChild(0).GetComponent<Image>();

        game.Push("1 TowerHealth {\"towerClient\":1,\"health\":70,\"healthType\":\"Heal\"}");
        game.UntilShown("tower 1 Cheif TeamA (-30.0, 0.0, 0.0) health 70");
        // A full tower shows health 100, so 70 fills the bar to 0.7 and later 40 fills it to 0.4.
        Assert.Equal(0.7f, bar.fillAmount, 3);
        // A Heal update leaves the model white. A Damage update tints it red, and it turns white
        // again within the limit passed to Until.
        Assert.Equal(Color.white, model.materials[0].color);

        game.Push("1 TowerHealth {\"towerClient\":1,\"health\":40,\"healthType\":\"Damage\"}");
        game.UntilShown("health 40");
        Assert.Equal(0.4f, bar.fillAmount, 3);
        Assert.Equal(Color.red, model.materials[0].color);
        game.Until(() => model.materials[0].color == Color.white, 1);
    }

    [Fact]
    public void TowerDestroy_LeavesARebuildSite_WhoseMenuOpensForItsOwner()
    {
        using var game = new Harness();
        game.StartMatch();
        // Holding A walks player 1 from x = -20 toward its own tower at x = -30 until the interact
        // prompt shows.
        game.Do("key A down");
        game.UntilShown("interact key shown");
        // F at the player's intact Cheif tower opens no menu.
        game.Do("key A up", "key F tap", "wait 0.1");
        Assert.DoesNotContain("towerMenuName", game.Show());

        // The destroy message turns tower 1 into an Empty site at the same spot.
        game.Push("1 TowerDestroy {\"towerClientId\":1,\"clientId\":1,\"towerType\":\"Empty\",\"position\":{\"x\":-30,\"y\":0,\"z\":0},\"rotation\":{\"w\":1}}");
        game.UntilShown("tower 1 Empty TeamA (-30.0, 0.0, 0.0)");
        // The big map now lists the site as EmptyLoc and has no CheifLoc. The second M closes the
        // map again.
        game.Do("key M tap");
        string map = game.Show();
        Assert.Contains("button EmptyLoc(Clone)", map);
        Assert.DoesNotContain("CheifLoc", map);
        game.Do("key M tap");

        game.UntilShown("interact key shown");
        // At the rebuild site F opens the menu, which offers at least Cheif and Turret.
        game.Do("key F tap");
        game.UntilShown("text towerMenuName: Cheif");
        Assert.Contains("text towerMenuName: Turret", game.Show());
    }

    [Fact]
    public void TowerDestroy_OfAnotherTower_RegistersItsRebuildSiteUnderThatTowersId()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 TowerSpawn {\"clientId\":9,\"towerType\":\"Cheif\",\"position\":{\"x\":0,\"y\":0,\"z\":20},\"rotation\":{\"w\":1}}");
        game.UntilShown("tower 9 Cheif");
        // towerClientId picks which tower becomes a site, while clientId 1 names its owner. The
        // new site keeps id 9, and tower 1 stays as it was.
        game.Push("1 TowerDestroy {\"towerClientId\":9,\"clientId\":1,\"towerType\":\"Empty\",\"position\":{\"x\":0,\"y\":0,\"z\":20},\"rotation\":{\"w\":1}}");
        game.UntilShown("tower 9 Empty TeamA (0.0, 0.0, 20.0)");
        Assert.Contains("tower 1 Cheif TeamA (-30.0, 0.0, 0.0)", game.Show());
    }

    [Fact]
    public void TowerMenu_OffersWhatTheSpiritPays_ClosesOnEscapeOrClose_AndBuyReplacesTheTower()
    {
        using var game = new Harness();
        game.StartMatch();
        // Sixty spirit is below the Turret's listed price of 70.
        game.Push("1 PlayerSpirit {\"clientId\":1,\"spirit\":60}");
        // Placed 6 units in +z from the player's spawn point, so W reaches it.
        game.Push("1 TowerSpawn {\"clientId\":9,\"towerType\":\"Cheif\",\"position\":{\"x\":-20,\"y\":0,\"z\":6},\"rotation\":{\"w\":1}}");
        game.UntilShown("tower 9 Cheif");
        game.Do("key W down");
        game.UntilShown("interact key shown");
        game.Do("key W up", "key F tap");
        game.UntilShown("text towerMenuName: Shop");
        string menu = game.Show();
        // The menu lists Shop, House and Turret, in that order.
        Assert.Equal(new[] { "Shop", "House", "Turret" }, Regex.Matches(menu, "text towerMenuName: (\\w+)").Select(m => m.Groups[1].Value));
        Assert.Contains("text towerMenuPrice: 70", menu);
        // With too little spirit, Do reports the Turret's buy button as covered and nothing else.
        Assert.Equal("button Turret/buyButton is covered\n", game.Do("click Turret/buyButton"));

        // The menu is closed three ways: with Escape, with F then closeButton, and with F twice
        // then closeButton.
        game.Do("key Escape tap", "wait 0.1");
        Assert.DoesNotContain("towerMenuName", game.Show());
        game.Do("key F tap", "wait 0.1", "click closeButton", "wait 0.1");
        Assert.DoesNotContain("towerMenuName", game.Show());
        game.Do("key F tap", "wait 0.1", "key F tap", "wait 0.1", "click closeButton", "wait 0.1");
        Assert.DoesNotContain("towerMenuName", game.Show());

        game.Do("key F tap", "wait 0.1", "click House/buyButton");
        // The purchase goes out over tcp and names the tower, the buyer, the type and the team.
        // The echo then shows tower 9 as a House at health 100.
        game.Until(() => game.ServerLog.Contains("client 1 tcp: TowerBuy {\"towerClientId\":9,\"clientId\":1,\"towerType\":\"House\",\"teamType\":\"TeamA\""));
        game.UntilShown("tower 9 House TeamA (-20.0, 0.0, 6.0) health 100");
        game.Do("key M tap");
        string map = game.Show();
        Assert.DoesNotContain("towerMenuName", map);
        // Only the player's own tower 1 is still a CheifLoc on the map, and tower 9 is now listed
        // as a HouseLoc.
        Assert.Single(Regex.Matches(map, "button CheifLoc"));
        Assert.Contains("button HouseLoc(Clone)", map);
    }

    [Fact]
    public void TowerMenu_DoesNotOpen_ForAPlayerOfAnotherTeamThanTheOwner()
    {
        using var game = new Harness();
        game.StartMatchWithBob();
        game.Push("1 TowerSpawn {\"clientId\":9,\"towerType\":\"Cheif\",\"position\":{\"x\":-20,\"y\":0,\"z\":0},\"rotation\":{\"w\":1}}");
        // Client 2 buys the tower for TeamB at player 1's spawn point. Player 1 is on TeamA, so F
        // opens nothing there.
        game.Push("1 TowerBuy {\"towerClientId\":9,\"clientId\":2,\"towerType\":\"House\",\"teamType\":\"TeamB\"}");
        game.UntilShown("tower 9 House TeamB (-20.0, 0.0, 0.0)");
        game.Do("wait 0.1", "key F tap", "wait 0.1");
        Assert.DoesNotContain("towerMenuName", game.Show());
    }

    [Fact]
    public void Turret_HoldsFireAtItsOwnTeam_AndTurnsToAndFiresAtAPlayerOfTheOtherTeam_AtTheServersRate()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 TowerSpawn {\"clientId\":9,\"towerType\":\"Cheif\",\"position\":{\"x\":-20,\"y\":0,\"z\":20},\"rotation\":{\"w\":1}}");
        // A team A turret 20 units in +z from the player, which walking W brings into range.
        game.Push("1 TowerBuy {\"towerClientId\":9,\"clientId\":1,\"towerType\":\"Turret\",\"teamType\":\"TeamA\"}");
        game.UntilShown("tower 9 Turret TeamA (-20.0, 0.0, 20.0)");
        game.Do("key W down");
        game.UntilShown("interact key shown");
        game.Do("key W up", "wait 1");
        // A full second next to a turret of the player's own team produces no bullets.
        Assert.Empty(GameManager.Instance.GetTurretBullets());

        // The server's echo of a team B player's purchase: the player now stands in an enemy turret's trigger.
        game.Push("1 TowerBuy {\"towerClientId\":9,\"clientId\":1,\"towerType\":\"Turret\",\"teamType\":\"TeamB\"}");
        game.UntilShown("tower 9 Turret TeamB (-20.0, 0.0, 20.0)");
        // Once the first bullet exists, 2.5 more seconds bring the count to exactly three, which
        // fixes the firing interval the test expects.
        game.Until(() => GameManager.Instance.GetTurretBullets().Count > 0);
        game.Host.RunFor(2.5);
        Assert.Equal(3, GameManager.Instance.GetTurretBullets().Count);
        Assert.Contains("\nBullet (", game.Show());
        var turret = (Turret)GameManager.Instance.GetTowers()[9];
        var player = GameManager.Instance.GetPlayer(1).transform.position;
        var aim = player - turret.turretHead.position;
        // Height is dropped before comparing. A dot product above 0.99 means the turret head
        // points within about 8 degrees of the player, since cos 8.1° ≈ 0.99.
        aim = new Vector3(aim.x, 0f, aim.z).normalized;
        var head = turret.turretHead.forward;
        Assert.True(head.x * aim.x + head.z * aim.z > 0.99f, $"aims {head}, player at {player}");
    }

    [Fact]
    public void Loot_SpawnedByTheServer_IsAskedForWithF_AndMarkedCollectedByTheEcho()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 LootSpawn {\"clientId\":4,\"name\":\"Gold\",\"position\":{\"x\":-20,\"y\":0,\"z\":4},\"rotation\":{\"w\":1},\"value\":10}");
        game.Push("1 LootSpawn {\"clientId\":5,\"name\":\"Small Spirit\",\"position\":{\"x\":-20,\"y\":0,\"z\":4},\"rotation\":{\"w\":1},\"value\":10}");
        // Both loots lie at the same spot, but only the Small Spirit loot is listed. The Gold
        // loot, id 4, never appears.
        game.UntilShown("loot 5 (-20.0, 0.0, 4.0) value 10");
        Assert.DoesNotContain("loot 4", game.Show());

        game.Do("key W down");
        game.UntilShown("interact key shown");
        game.Do("key F tap", "key W up");
        // F only sends LootCollect over tcp. The loot shows as collected only after the echo, and
        // the prompt is gone afterwards.
        game.Until(() => game.ServerLog.Contains("client 1 tcp: LootCollect {\"lootClientId\":5,\"clientId\":1}"));
        game.UntilShown("loot 5 (-20.0, 0.0, 4.0) value 10 collected");
        Assert.DoesNotContain("interact key shown", game.Show());
    }

    [Fact]
    public void Bounty_ForThisPlayer_AddsARowWithItsCountdown_AndRemoveDropsIt()
    {
        using var game = new Harness();
        game.StartMatch();
        // The duration tick is absolute. ServerTick + 3000 shows as 01:00, so 3000 ticks are 60 s,
        // and the reward's 1500 ticks show as 00:30.
        game.Push($"1 BountyAdd {{\"clientId\":1,\"bountyType\":\"CollectSpirit\",\"bountyTaskValue\":50,\"bountyTaskDurationTick\":{game.MatchServer.ServerTick + 3000},\"reward\":{{\"rewardType\":\"Damage\",\"rewardValue\":10,\"rewardDurationTick\":1500}}}}");
        game.UntilShown("text bountyText: 50  CollectSpirit");
        string shown = game.Show();
        Assert.Contains("text rewardText: +10 Damage For 00:30", shown);
        // A tick may pass before Show runs, so 00:59 is accepted as well.
        Assert.Matches("text timerText: (01:00|00:59)", shown);
        game.UntilShown("text timerText: 00:57");

        // The remove message carries no duration tick, yet it still drops the row.
        game.Push("1 BountyRemove {\"clientId\":1,\"bountyType\":\"CollectSpirit\",\"bountyTaskValue\":50,\"reward\":{\"rewardType\":\"Damage\",\"rewardValue\":10}}");
        game.Until(() => !game.Show().Contains("bountyText"));
    }

    [Fact]
    public void Reward_AddsARowWithItsCountdown_RaisesTheDamage_AndRemoveUndoesBoth()
    {
        using var game = new Harness();
        game.StartMatch();
        // Opening the inventory shows the weapon's base damage of 20.
        game.Do("key I tap");
        game.UntilShown("text weaponDamage: 20");
        game.Push($"1 RewardAdd {{\"clientId\":1,\"rewardType\":\"Damage\",\"rewardValue\":25,\"rewardDurationTick\":{game.MatchServer.ServerTick + 3000}}}");
        game.UntilShown("text rewardText: +25 Damage");
        Assert.Matches("text timerText: (01:00|00:59)", game.Show());
        game.Do("key I tap", "key I tap");
        game.UntilShown("text weaponDamage: 25");

        game.Push("1 RewardRemove {\"clientId\":1,\"rewardType\":\"Damage\",\"rewardValue\":25}");
        game.Until(() => !game.Show().Contains("rewardText"));
        game.Do("key I tap", "key I tap");
        game.UntilShown("text weaponDamage: 20");
    }

    [Fact]
    public void MapOrder_FromThePlayersTowerToAnother_IsSent_AndItsEchoHighlightsNotifiesAndAddsATask_TwiceOver()
    {
        using var game = new Harness();
        game.StartMatch();
        game.Push("1 TowerSpawn {\"clientId\":9,\"towerType\":\"Cheif\",\"position\":{\"x\":-30,\"y\":0,\"z\":30},\"rotation\":{\"w\":1}}");
        // Two towers with no owner, north and south of the player's tower 1 at (-30, 0, 0).
        game.Push("1 TowerSpawn {\"clientId\":8,\"towerType\":\"Cheif\",\"position\":{\"x\":-30,\"y\":0,\"z\":-30},\"rotation\":{\"w\":1}}");
        game.UntilShown("tower 9 Cheif");
        game.Do("key M tap");
        game.UntilShown("button CheifLoc(Clone)");

        // Tower 9 has no owner, so it cannot be the source: the click picks nothing.
        game.Do("click CheifLoc#2", "click CheifLoc#1");
        // From the asserts, CheifLoc#1 is tower 1, #2 is tower 9 and #3 is tower 8. Clicking #1
        // selects the player's own tower as the source.
        Assert.Contains("tower 1 Cheif TeamA (-30.0, 0.0, 0.0) health 100 selected on the map", game.Show());
        Assert.DoesNotContain("tower 9 Cheif TeamA (-30.0, 0.0, 30.0) health 100 selected", game.Show());
        // A second click on a target sends MapOrderAdd over udp from tower 1 to tower 9. The echo
        // shows a message, highlights tower 9 and adds a task with a +10 Damage reward for 01:00.
        game.Do("click CheifLoc#2");
        game.Until(() => game.ServerLog.Contains("client 1 udp: MapOrderAdd {\"orderGiverClient\":1,\"fromTowerClient\":1,\"toTowerClient\":9"));
        game.UntilShown("text message: Go Acquire Cheif 9");
        Assert.Contains("tower 9 Cheif TeamA (-30.0, 0.0, 30.0) health 100 selected on the map", game.Show());
        game.Do("key T tap");
        game.UntilShown("text discriptionText: Go Acquire Cheif 9");
        Assert.Contains("text rewardText: +10 Damage For 01:00", game.Show());

        game.Push("1 MapOrderRemove {\"orderGiverClient\":1,\"fromTowerClient\":1,\"toTowerClient\":9}");
        // The newline right after health 100 shows that tower 1 is no longer marked as selected.
        game.UntilShown("tower 1 Cheif TeamA (-30.0, 0.0, 0.0) health 100\n");
        game.Do("key M tap", "click CheifLoc#1", "click CheifLoc#3");
        game.UntilShown("text message: Go Acquire Cheif 8");
        game.Do("key T tap");
        // The second order adds a task for tower 8 beside the one for tower 9.
        Assert.Equal(2, Regex.Matches(game.Show(), "text discriptionText: Go Acquire Cheif [98]").Count);
    }

    [Fact]
    public void AnotherPlayer_ShowsOnTheMinimapInItsTeamsColour_AndItsBountyIsNotListedHere()
    {
        using var game = new Harness();
        var bob = game.StartMatchWithBob();

        // Ann's own blip is white and Bob's red, the colour of the other team.
        game.UntilShown("minimap player 2 (red) (100.0, 0.0)");
        // Ann's own blip is white, given as rgb 1, 1, 1.
        Assert.Contains("minimap player 1 (rgb 1, 1, 1) (-100.0, 0.0)", game.Show());

        // Bob's host hides Ann while her Invisibility lasts.
        game.Push("all AbilityPurchase {\"clientId\":1,\"ability\":0}");
        // Q is pressed only after the purchase echo has marked the ability as bought.
        game.Until(() => GameManager.Instance.GetCurrentPlayer().GetAbilityManager().GetAbilities()[0].isPurchased);
        game.Do("key Q tap");
        game.Until(() => bob.Shows("player 1 TeamA (-20.0, 0.0, 0.0) health 150 invisible"));
        // Asks Bob's host for a new listing until Ann's latest line ends at health 150, so the
        // invisible mark has gone.
        game.Until(() =>
        {
            bob.Send("show");
            return Regex.Matches(bob.Output, "player 1 TeamA.*").Last().Value.EndsWith("health 150");
        });

        long end = game.MatchServer.ServerTick + 3000;
        game.Push($"1 BountyAdd {{\"clientId\":2,\"bountyType\":\"KillPlayers\",\"bountyTaskValue\":3,\"bountyTaskDurationTick\":{end},\"reward\":{{\"rewardType\":\"Speed\",\"rewardValue\":5}}}}");
        game.Push($"1 BountyAdd {{\"clientId\":1,\"bountyType\":\"CollectSpirit\",\"bountyTaskValue\":50,\"bountyTaskDurationTick\":{end},\"reward\":{{\"rewardType\":\"Damage\",\"rewardValue\":10}}}}");
        game.UntilShown("text bountyText: 50  CollectSpirit");
        // The bounty for client 2 adds no row, so only Ann's CollectSpirit row is listed.
        Assert.Single(Regex.Matches(game.Show(), "text bountyText"));
    }

    [Fact]
    public void GameOver_ShowsTheTeamThatDidNotLose_AsTheWinner()
    {
        using var game = new Harness();
        game.StartMatch();
        // looserTeam names TeamA as the loser, so TeamB is shown as the winner. The local player
        // is not told they are out.
        game.Push("1 GameOver {\"looserTeam\":\"TeamA\"}");
        game.UntilShown("text winnerText: TeamB Wins");
        Assert.Contains("text gameOverTimer: Game Over\n", game.Show());
        Assert.DoesNotContain("You are out", game.Show());
    }

    [Fact]
    public void Hud_ITAndMOpenOnePanelAtATime_EscapeClosesThem_AndThePlayersTextsShow()
    {
        using var game = new Harness();
        game.StartMatch();
        string[] panels = { "inventory", "taskScript", "bigMap" };
        // Each key opens its own panel and closes the one before, so exactly one of the three
        // panels is found each time.
        foreach (var (key, open) in new[] { ("I", "inventory"), ("T", "taskScript"), ("M", "bigMap") })
        {
            game.Do($"key {key} tap");
            Assert.Equal(new[] { open }, panels.Where(p => GameObject.Find(p) != null));
        }
        game.Do("key Escape tap");
        Assert.DoesNotContain(panels, p => GameObject.Find(p) != null);

        game.Push("1 PlayerSpirit {\"clientId\":1,\"spirit\":70}");
        game.Push("1 StatusEffect {\"clientId\":1,\"effectType\":\"Freeze\",\"duration\":1}");
        // The Freeze text was pushed last, so once it shows the earlier spirit update has been
        // handled too.
        game.UntilShown("text statusEffectText: Freeze!");
        string shown = game.Show();
        Assert.Contains("text clientIdText: 1\n", shown);
        Assert.Contains("text categoryText: Cheif\n", shown);
        Assert.Contains("text spiritText: 70\n", shown);

        // A text to fade (the scene lists none) is hidden once the fade time, 10 s after the match loaded, has passed.
        var hint = new GameObject("hint").AddComponent<TextMeshProUGUI>();
        // Harness.Field gives the UI controller's textsToFade list, and the new text is added to
        // it, so the fade hides it.
        Harness.Field<List<TextMeshProUGUI>>(GameManager.Instance.GetUIController(), "textsToFade").Add(hint);
        game.Until(() => !hint.gameObject.activeSelf);
    }
}
