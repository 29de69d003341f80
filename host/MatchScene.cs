// The "PlayerMovement" scene as the editor would hold it: the match's managers, the HUD under
// "Canvas", the touch controls, the camera rig and the sun, with the tower, loot, map and panel
// prefabs and the tower and loot tables. The player prefabs and the weapon UI are in PlayerPrefabs.cs.
using System;
using System.Collections.Generic;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    // Each tower type with its script and its map icon's script.
    private static readonly (TowerType type, Type tower, Type icon)[] TowerKinds =
    {
        (TowerType.Empty, typeof(EmptySpace), typeof(EmptyLoc)),
        (TowerType.Cheif, typeof(CheifTower), typeof(CheifLoc)),
        (TowerType.General, typeof(GeneralTower), typeof(GeneralLoc)),
        (TowerType.Soldier, typeof(SoldierTower), typeof(SoldierLoc)),
        (TowerType.Shop, typeof(Shop), typeof(ShopLoc)),
        (TowerType.House, typeof(House), typeof(LocationIcon)),
        (TowerType.Turret, typeof(Turret), typeof(TurretLoc)),
    };

    // Spirit a tower of each type costs (the rebuild price for the spawn towers).
    private static readonly Dictionary<TowerType, int> TowerCosts = new Dictionary<TowerType, int>
    {
        [TowerType.Empty] = 0, [TowerType.Cheif] = 100, [TowerType.General] = 80, [TowerType.Soldier] = 60,
        [TowerType.Shop] = 50, [TowerType.House] = 30, [TowerType.Turret] = 70,
    };

    /// <summary>
    /// Team colours and the own-player colour, shared by towers, players and blips. None equals a
    /// colour that GameHost's ColorName names, so the listing prints them as rgb.
    /// </summary>
    private static readonly Color TeamAColor = new Color(0.2f, 0.4f, 1f), TeamBColor = new Color(1f, 0.3f, 0.2f), OwnColor = new Color(0.2f, 1f, 0.4f);

    /// <summary>
    /// Builds the match scene object by object. Hud runs first because it sets UIController's
    /// playerUI, and the ping text and the game-over timer are later parented under
    /// ui.GetPlayerUI().
    /// </summary>
    private static void PlayerMovement()
    {
        Object("EventSystem").AddComponent<EventSystem>();
        Object("ClientBehaviour").AddComponent<ClientBehaviour>();

        var camera = Object("Main Camera");
        camera.tag = "MainCamera";
        // The camera sits 5 up at z -50, the near edge of the 100-unit world box built below.
        camera.transform.position = new Vector3(0f, 5f, -50f);
        camera.AddComponent<Camera>();
        var rig = Object("CinemachineCamera");
        rig.AddComponent<CinemachineCamera>();
        rig.AddComponent<CinemachineOrbitalFollow>();
        rig.AddComponent<CinemachineInputAxisController>();

        var sun = Object("Directional Light");
        sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
        // The GameManager's sun field is given this component at the end.
        var time = sun.AddComponent<GameTimeController>();

        // The play area the big map shows; only its bounds are read.
        var worldBounds = Object("WorldBounds").AddComponent<BoxCollider>();
        // The box is centred on the origin, so the play area spans -50 to 50 on x and z. The
        // minimap's worldSize of 100 covers the same width.
        worldBounds.size = new Vector3(100f, 20f, 100f);
        worldBounds.enabled = false;

        var canvas = Rect("Canvas", null);
        canvas.AddComponent<Canvas>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
        var ui = canvas.AddComponent<UIController>();
        Hud(ui, canvas.transform, worldBounds);
        WeaponUi(ui, canvas.transform);
        TouchControls(canvas.transform);
        Minimap(canvas.transform);

        var ping = Object("PingController").AddComponent<PingController>();
        Set(ping, "pingText", Text("pingText", ui.GetPlayerUI().transform));

        var manager = Object("GameManager").AddComponent<GameManager>();
        Set(manager, "playerAList", PlayerPrefabs(Team.TeamA));
        Set(manager, "playerBList", PlayerPrefabs(Team.TeamB));
        var towers = TowerPrefabs();
        // Order of each team's tower prefab array: index 0 Cheif, 1 General, 2 Soldier.
        var kinds = new[] { TowerType.Cheif, TowerType.General, TowerType.Soldier };
        Set(manager, "towerAPrefab", Array.ConvertAll(kinds, k => towers[(k, Team.TeamA)]));
        Set(manager, "towerBPrefab", Array.ConvertAll(kinds, k => towers[(k, Team.TeamB)]));
        var towerTable = new TowerTableSO { name = "TowerTable" };
        // One table row per TowerKinds entry, seven in all, each holding both teams' prefabs. A
        // type missing from TowerCosts would throw KeyNotFoundException here.
        foreach (var (type, _, _) in TowerKinds)
            towerTable.Items.Add(new TowerItem { type = type, cost = TowerCosts[type], TeamAPrefab = towers[(type, Team.TeamA)], TeamBPrefab = towers[(type, Team.TeamB)] });
        Set(manager, "towerTableSO", towerTable);
        Set(manager, "lootTableSO", LootTable());
        var notification = Engine.Prefab("Notification").AddComponent<Notification>();
        Set(notification, "message", Text("message", notification));
        Set(manager, "notificationPrefab", notification);
        // Unity's serializer leaves no [Serializable] field null: the scene holds an empty order.
        Set(manager, "currentMapOrder", new MapOrder());
        Set(manager, "uiController", ui);
        Set(manager, "gameOverTimer", Text("gameOverTimer", ui.GetPlayerUI().transform));
        Set(manager, "sun", time);
    }

    /// <summary>The UIController's texts, bars and panels, each on an object named after its field.</summary>
    private static void Hud(UIController ui, Transform canvas, BoxCollider worldBounds)
    {
        // Fields that hold arrays get one-element arrays: one text or bar each.
        var playerUI = Rect("playerUI", canvas);
        Set(ui, "playerUI", playerUI);
        Set(ui, "clientIdText", new TMP_Text[] { Text("clientIdText", playerUI.transform) });
        Set(ui, "categoryText", new TMP_Text[] { Text("categoryText", playerUI.transform) });
        Set(ui, "spiritText", new TMP_Text[] { Text("spiritText", playerUI.transform, "0") });
        Set(ui, "healthBar", new[] { Image("healthBar", playerUI.transform) });
        // The extra health bar starts empty (fill 0). The main bar keeps the default fill of 1,
        // full.
        Set(ui, "extraHealthBar", new[] { Image("extraHealthBar", playerUI.transform, 0f) });
        var status = Text("statusEffectText", playerUI.transform);
        status.gameObject.SetActive(false);
        Set(ui, "statusEffectText", status);
        // Empty arrays rather than null, as the serializer would hold them.
        Set(ui, "androidEnable", new GameObject[0]);
        Set(ui, "androidDisable", new GameObject[0]);
        Set(ui, "healthUI", Rect("healthUI", canvas));

        var bigMap = Rect("bigMap", canvas).AddComponent<BigMap>();
        var viewport = Rect("viewport", bigMap.transform);
        ((RectTransform)viewport.transform).sizeDelta = new Vector2(1920f, 1080f);
        // A 1000 by 1000 map rect inside a viewport the size of the canvas. The world bounds box
        // is handed over with them.
        var mapRect = Rect("mapRect", viewport.transform);
        ((RectTransform)mapRect.transform).sizeDelta = new Vector2(1000f, 1000f);
        Set(bigMap, "viewport", viewport.transform);
        Set(bigMap, "mapRect", mapRect.transform);
        Set(bigMap, "worldBounds", worldBounds);
        Set(ui, "bigMap", bigMap);

        // The task, bounty and reward managers share one shape: a prefab of one list entry with
        // its texts, plus a content object under the manager, both handed to it.
        var task = Rect("taskScript", canvas).AddComponent<TaskScript>();
        var taskItem = Engine.Prefab("TaskItem").AddComponent<TaskItem>();
        Set(taskItem, "discriptionText", Text("discriptionText", taskItem));
        Set(taskItem, "rewardText", Text("rewardText", taskItem));
        Set(task, "taskItemPrefab", taskItem);
        Set(task, "taskContent", Rect("taskContent", task.transform).transform);
        Set(ui, "taskScript", task);

        var bounties = Rect("bountyManager", canvas).AddComponent<BountyManager>();
        var bounty = Engine.Prefab("InventoryBounty").AddComponent<InventoryBounty>();
        Set(bounty, "bountyText", Text("bountyText", bounty));
        Set(bounty, "rewardText", Text("rewardText", bounty));
        Set(bounty, "timerText", Text("timerText", bounty));
        Set(bounties, "inventoryBountyPrefab", bounty);
        Set(bounties, "inventoryBountyContent", Rect("inventoryBountyContent", bounties.transform).transform);
        Set(ui, "bountyManager", bounties);

        var rewards = Rect("rewardManager", canvas).AddComponent<RewardManager>();
        var reward = Engine.Prefab("InventoryReward").AddComponent<InventoryReward>();
        Set(reward, "rewardText", Text("rewardText", reward));
        Set(reward, "timerText", Text("timerText", reward));
        Set(rewards, "inventoryRewardPrefab", reward);
        Set(rewards, "inventoryRewardContent", Rect("inventoryRewardContent", rewards.transform).transform);
        Set(ui, "rewardManager", rewards);

        var respawn = Rect("respawn", canvas).AddComponent<Respawn>();
        Set(respawn, "timerText", Text("timerText", respawn));
        // The respawn panel starts hidden.
        respawn.gameObject.SetActive(false);
        Set(ui, "respawn", respawn);

        var gameOver = Rect("gameOver", canvas).AddComponent<GameOver>();
        var individual = Rect("individualPanel", gameOver.transform);
        // This text is fixed and no field holds it.
        Text("individualText", individual.transform, "You are out");
        individual.SetActive(false);
        var final = Rect("finalPanel", gameOver.transform);
        Set(gameOver, "winnerText", Text("winnerText", final.transform));
        final.SetActive(false);
        Set(gameOver, "individualPanel", individual);
        Set(gameOver, "finalPanel", final);
        Set(ui, "gameOver", gameOver);
    }

    /// <summary>The touch controls, named after AndroidInputSystem's fields; the interact button starts hidden.</summary>
    private static void TouchControls(Transform canvas)
    {
        // Each control is an object named after the AndroidInputSystem field it fills.
        var input = Rect("AndroidInputSystem", canvas).AddComponent<AndroidInputSystem>();
        input.Movement = Rect("Movement", input.transform).AddComponent<FixedJoystick>();
        input.Rotation = Rect("Rotation", input.transform).AddComponent<DynamicJoystick>();
        input.AndroidSprint = Rect("AndroidSprint", input.transform).AddComponent<AndroidSprint>();
        input.Jump = Rect("Jump", input.transform).AddComponent<AndroidJump>();
        input.LightAttack = Rect("LightAttack", input.transform).AddComponent<LightAttackButton>();
        input.HeavyAttack = Rect("HeavyAttack", input.transform).AddComponent<HeavyAttackButton>();
        input.PrimaryAbility = Rect("PrimaryAbility", input.transform).AddComponent<PrimaryAbilityButton>();
        input.SecondryAbility = Rect("SecondryAbility", input.transform).AddComponent<SecondryAbilityButton>();
        input.InteractKeyIndicator = Rect("InteractKeyIndicator", input.transform).AddComponent<InteractKeyIndicator>();
        // Hidden at start. GameHost prints "interact key shown" only once this is active again.
        input.InteractKeyIndicator.gameObject.SetActive(false);
    }

    /// <summary>The minimap in the corner: a masked container, the map content and the blips' parent.</summary>
    private static void Minimap(Transform canvas)
    {
        var minimap = Rect("MinimapManager", canvas).AddComponent<MinimapManager>();
        var container = Rect("minimapContainer", minimap.transform);
        var box = (RectTransform)container.transform;
        // Anchors and pivot at (1,1) pin the 250 by 250 box to the canvas's top-right corner.
        box.anchorMin = box.anchorMax = box.pivot = Vector2.one;
        box.sizeDelta = new Vector2(250f, 250f);
        var content = Rect("mapContent", container.transform);
        ((RectTransform)content.transform).sizeDelta = new Vector2(500f, 500f);
        var icons = Rect("iconsContainer", content.transform);
        var icon = Engine.Prefab("MinimapIcon");
        icon.AddComponent<RectTransform>();
        icon.AddComponent<Image>();
        Set(minimap, "minimapContainer", box);
        Set(minimap, "mapContent", content.transform);
        Set(minimap, "iconsContainer", icons.transform);
        Set(minimap, "iconPrefab", icon);
        Set(minimap, "minimapMask", container.AddComponent<Mask>());
        // Matches the 100-unit width of the world bounds box.
        minimap.worldSize = 100f;
    }

    /// <summary>A tower prefab per type and team, sharing the menu, health bar, map icon and bullet prefabs.</summary>
    private static Dictionary<(TowerType, Team), Tower> TowerPrefabs()
    {
        // The menu, row, health bar, bullet and destroy-effect prefabs are each built once here
        // and shared by every tower prefab.
        var menu = Rect("TowerMenu", null, prefab: true).AddComponent<TowerMenu>();
        var row = Rect("TowerMenuPrefab", null, prefab: true).AddComponent<TowerMenuPrefab>();
        Set(row, "towerMenuName", Text("towerMenuName", row));
        Set(row, "towerMenuPrice", Text("towerMenuPrice", row));
        // Wired persistently on the row prefab, so each row cloned into the menu calls its own
        // OnClickBuy.
        PrefabButton("buyButton", row, "Buy", row, nameof(TowerMenuPrefab.OnClickBuy));
        // Drawn over the row, so it blocks the Buy button while shown.
        var disable = Image("disableLayer", row.transform);
        // Full-stretch anchors with a zero sizeDelta make the layer exactly the row's box. Added
        // after the Buy button, it follows that button in child order. That is the pattern
        // GameHost's Covered looks for, so "click" reports the button as covered while the layer
        // is active.
        var cover = (RectTransform)disable.transform;
        cover.anchorMin = Vector2.zero;
        cover.anchorMax = Vector2.one;
        cover.sizeDelta = Vector2.zero;
        disable.color = new Color(0f, 0f, 0f, 0.5f);
        Set(row, "disableLayer", disable.gameObject);
        Set(menu, "towerMenuPrefab", row);
        Set(menu, "content", Rect("content", menu.transform).transform);
        PrefabButton("closeButton", menu, "Close", menu, nameof(TowerMenu.CloseTab));

        var health = Rect("TowerHealth", null, prefab: true).AddComponent<TowerHealth>();
        Set(health, "healthBar", Image("healthBar", health.transform));

        var bullet = Engine.Prefab("Bullet").AddComponent<Bullet>();
        var body = bullet.gameObject.AddComponent<Rigidbody>();
        // The turret's bullet flies without gravity.
        body.useGravity = false;
        Set(bullet, "rb", body);

        var vfx = Engine.Prefab("TowerDestroyVfx").AddComponent<VfxDestroyWithDelay>();
        var towers = new Dictionary<(TowerType, Team), Tower>();
        // One map icon prefab per tower type, shared by both teams. Seven types and two teams give
        // 14 tower prefabs, keyed by (type, team).
        foreach (var (type, script, iconScript) in TowerKinds)
        {
            var icon = MapIcon(iconScript);
            foreach (var team in new[] { Team.TeamA, Team.TeamB })
                towers[(type, team)] = TowerPrefab(type, team, script, icon, menu, health, bullet, vfx);
        }
        return towers;
    }

    private static Tower TowerPrefab(TowerType type, Team team, Type script, LocationIcon icon, TowerMenu menu, TowerHealth health, Bullet bullet, VfxDestroyWithDelay vfx)
    {
        // Named by type and team, for example "TurretTowerTeamB".
        var root = Engine.Prefab($"{type}Tower{team}");
        var tower = (Tower)root.AddComponent(script);
        var trigger = root.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        // The trigger box sits on the ground: a centre at y 3 and a height of 6 span y 0 to 6.
        // Turrets get 16 by 16 across; every other type gets 6 by 6.
        trigger.size = type == TowerType.Turret ? new Vector3(16f, 6f, 16f) : new Vector3(6f, 6f, 6f);
        trigger.center = new Vector3(0f, 3f, 0f);
        Set(tower, "playerTeam", team);
        Set(tower, "towerType", type);
        Set(tower, "indicatorLocation", Point("indicatorLocation", root.transform, new Vector3(0f, 3f, 0f)));
        Set(tower, "healthLoc", Point("healthLoc", root.transform, new Vector3(0f, 5f, 0f)));
        // The player spawn point lies 4 units along the tower's local +z.
        tower.PlayerSpawnPosition = Point("PlayerSpawnPosition", root.transform, new Vector3(0f, 0f, 4f));
        Set(tower, "towerMenuPrefab", menu);
        // Empty spaces get no health bar prefab; every other type does.
        if (type != TowerType.Empty) Set(tower, "towerHealthPrefab", health);
        // Every tower prefab starts at 100 health, whatever its type.
        Set(tower, "health", 100f);
        Set(tower, "mapIconPrefab", icon);
        tower.myPlayerColor = OwnColor;
        Set(tower, "teamColor", team == Team.TeamA ? TeamAColor : TeamBColor);
        var model = Object("Model", root.transform).AddComponent<MeshRenderer>();
        model.materials = new[] { new Material { name = "Tower", color = Color.white } };
        Set(tower, "meshRenderer", model);
        Set(tower, "matInd", 0);
        Set(tower, "damageWaitTime", 0.2f);
        Set(tower, "damageColor", Color.red);
        Set(tower, "destroyVfxPrefab", vfx);
        if (tower is Turret turret)
        {
            turret.turretHead = Point("turretHead", root.transform, new Vector3(0f, 4f, 0f));
            // The fire point is 1.5 in front of a head that is 4 up, so it lies at (0, 4, 1.5) in
            // the tower's local space.
            turret.firePoint = Point("firePoint", turret.turretHead, new Vector3(0f, 0f, 1.5f));
            turret.muzzleFlashes = new[] { Object("muzzleFlash", turret.firePoint).AddComponent<ParticleSystem>() };
            turret.bulletPrefab = bullet;
            // The prefab's own rate; a bought turret takes the server's building stats instead.
            turret.fireRate = 2f;
        }
        return tower;
    }

    /// <summary>A map icon prefab: coloured image, a click that asks for a map order, and a hidden highlight.</summary>
    private static LocationIcon MapIcon(Type script)
    {
        // House uses the base LocationIcon script, so its object is named HouseLoc instead of the
        // script name. The other six take their script's type name.
        var go = Rect(script == typeof(LocationIcon) ? "HouseLoc" : script.Name, null, prefab: true);
        go.AddComponent<Image>();
        var icon = (LocationIcon)go.AddComponent(script);
        Set(icon, "rectTransform", go.transform);
        var selected = Image("selectedObj", go.transform);
        // The hidden highlight. GameHost reads this private field by reflection and prints
        // "selected on the map" while it is active.
        selected.gameObject.SetActive(false);
        Set(icon, "selectedObj", selected.gameObject);
        // A persistent listener, so every icon cloned from this prefab calls its own OnClick.
        go.AddComponent<Button>().onClick.AddPersistentListener(icon, nameof(LocationIcon.OnClick));
        return icon;
    }

    /// <summary>The loot table: spirit pickups, each with its prefab.</summary>
    private static LootTableSO LootTable()
    {
        var table = new LootTableSO { name = "LootTable" };
        // Small pickups are worth 5 to 15 spirit and large ones 20 to 50, with weights 70 and 30.
        table.Items.Add(new LootItem { id = "spirit_small", displayName = "Small Spirit", weight = 70f, minValue = 5, maxValue = 15, prefab = LootPrefab("SmallSpirit") });
        table.Items.Add(new LootItem { id = "spirit_large", displayName = "Large Spirit", weight = 30f, minValue = 20, maxValue = 50, prefab = LootPrefab("LargeSpirit") });
        return table;
    }

    private static Loot LootPrefab(string name)
    {
        var loot = Engine.Prefab(name).AddComponent<Loot>();
        var trigger = loot.gameObject.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(2f, 2f, 2f);
        // A 2 by 2 by 2 trigger centred 1 up, spanning y 0 to 2.
        trigger.center = new Vector3(0f, 1f, 0f);
        Set(loot, "indicatorLocation", Point("indicatorLocation", loot.transform, new Vector3(0f, 2f, 0f)));
        Set(loot, "initialSpirit", Object("initialSpirit", loot.transform));
        var collected = Object("collectedSpirit", loot.transform);
        // The collected look starts hidden and the initial one shown.
        collected.SetActive(false);
        Set(loot, "collectedSpirit", collected);
        var blip = loot.gameObject.AddComponent<MinimapBlip>();
        // Yellow is one of the five colours GameHost's ColorName names.
        Set(blip, "defaultColor", Color.yellow);
        Set(blip, "isStaticBuilding", true);
        return loot;
    }

    /// <summary>An empty child at a local position: an anchor such as a fire point.</summary>
    private static Transform Point(string name, Transform parent, Vector3 at)
    {
        var point = Object(name, parent).transform;
        point.localPosition = at;
        return point;
    }

    /// <summary>A UI object (with a RectTransform); prefab makes it the root of a prefab.</summary>
    private static GameObject Rect(string name, Transform parent, bool prefab = false)
    {
        var go = prefab ? Engine.Prefab(name) : Object(name, parent);
        // Every object made here gets a RectTransform. Prefab roots come from Engine.Prefab; the
        // others come from Object under the parent, which is null for the Canvas.
        go.AddComponent<RectTransform>();
        return go;
    }

    private static Image Image(string name, Transform parent, float fill = 1f)
    {
        var image = Rect(name, parent).AddComponent<Image>();
        // A fill of 1, the default, means a full bar or image.
        image.fillAmount = fill;
        return image;
    }

    /// <summary>A button whose click is wired as in the editor, so a prefab's clones keep it.</summary>
    private static Button PrefabButton(string name, Component parent, string label, Component target, string method)
    {
        var button = Button(name, parent, label);
        button.onClick.AddPersistentListener(target, method);
        return button;
    }
}
