// The player prefabs of the "PlayerMovement" scene, as the editor would hold them: one per
// character kind and team, each with the movement, jump, swim, parkour, status effect, weapon and
// ability components and their child objects, projectile, mine and effect prefabs, and data assets.
// Also the shop menu, the inventory and the popup prefab that the weapons and abilities use.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>[melee, ranged, throw]: each starts with its character's weapon; slot 1's ability is chakram chain or arrow rain.</summary>
    private static List<PlayerController> PlayerPrefabs(Team team)
    {
        // Each call, one per team, builds its own floating text, death effect, map icon, parkour
        // actions, projectiles and abilities. The team's three players share them.
        var floatingText = Engine.Prefab("FloatingText").AddComponent<FloatingText>();
        Set(floatingText, "text", Text("text", floatingText));
        var deathVfx = Engine.Prefab("PlayerDestroyVfx").AddComponent<VfxDestroyWithDelay>();
        var mapIcon = Rect("PlayerMapIcon", null, prefab: true);
        mapIcon.AddComponent<Image>();

        // One action per ParkourActionType except None. ClimbUp matches the right hand to the
        // target and every other type the right foot, all between 0.1 and 0.6 of the clip.
        var parkour = new List<ParkourActionSO>();
        foreach (ParkourActionType type in Enum.GetValues(typeof(ParkourActionType)))
        {
            if (type == ParkourActionType.None) continue;
            parkour.Add(new ParkourActionSO
            {
                name = type.ToString(), actionType = type, rotateToObstacle = true, enableTargetMatching = true,
                matchBodyPart = type == ParkourActionType.ClimbUp ? AvatarTarget.RightHand : AvatarTarget.RightFoot,
                matchStartTime = 0.1f, matchTargetTime = 0.6f, matchPositionOffset = new Vector3(0f, 0.05f, 0f),
            });
        }

        // The projectiles' effects are indexed by team - 1, so each holds one per team.
        var bolt = Projectile<CrossbowProjectile>("CrossbowProjectile");
        foreach (var layer in new[] { "vfxLayer1", "vfxLayer2", "vfxLayer3" })
            Set(bolt, layer, new[] { Effect(layer + "A", bolt.transform), Effect(layer + "B", bolt.transform) });
        var chakram = Projectile<ChakramProjectile>("ChakramProjectile");
        // The chakram flies without gravity and gets a spin component.
        chakram.GetComponent<Rigidbody>().useGravity = false;
        chakram.gameObject.AddComponent<ChakramRotation>();
        foreach (var field in new[] { "projectileVfx", "hitVfx" })
            Set(chakram, field, new[] { Effect(field + "A", chakram.transform).gameObject, Effect(field + "B", chakram.transform).gameObject });
        var mine = Engine.Prefab("Landmine").AddComponent<Landmine>();
        // The mine prefab gets its script and a model, and no collider here.
        Model<MeshRenderer>(mine.transform);

        var arrowRain = Engine.Prefab("ArrowRainProjectile");
        arrowRain.AddComponent<Rigidbody>();
        arrowRain.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.6f);
        arrowRain.AddComponent<ArrowRainProjectile>();
        var chain = Engine.Prefab("AbilityChakramProjectile");
        chain.AddComponent<Rigidbody>().useGravity = false;
        chain.AddComponent<AbilityChakramProjectile>();
        Model<MeshRenderer>(chain.transform);
        // Costs are 150 for invisibility and 200 for each of the other two. Invisibility carries
        // no prefab; the chain and arrow-rain abilities carry theirs.
        var invisibility = new AbilityData { name = "Invisibility", abilityId = "invisibility", displayName = "Invisibility", abilityType = AbilityType.Invisibility, icon = new Texture(), cost = 150, valueA = 5f, valueB = 5f };
        var chakramChain = new AbilityData { name = "ChakramChain", abilityId = "chakramchain", displayName = "Chakram Chain", abilityType = AbilityType.ChakramChain, icon = new Texture(), cost = 200, valueB = 30f, enableChain = true, prefab = chain };
        var arrows = new AbilityData { name = "ArrowRain", abilityId = "arrowrain", displayName = "Arrow Rain", abilityType = AbilityType.ArrowRain, icon = new Texture(), cost = 200, valueB = 25f, prefab = arrowRain };

        var players = new List<PlayerController>();
        // List order is Melee, Ranged, Throw. Melee starts with the sword and chakram chain,
        // Ranged with the crossbow and arrow rain, Throw with the chakram and chakram chain.
        foreach (var (kind, weapon, ability) in new[] { ("Melee", WeaponType.Sword, chakramChain), ("Ranged", WeaponType.Crossbow, arrows), ("Throw", WeaponType.Chakram, chakramChain) })
        {
            // Named by kind and team, for example "PlayerRangedTeamA".
            var root = Engine.Prefab($"Player{kind}{team}");
            root.tag = "Player";
            // First, so GetComponent<MonoBehaviour>() finds it (abilities run their coroutines on it).
            var player = root.AddComponent<PlayerController>();
            root.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            var animator = root.AddComponent<Animator>();
            animator.SetLayers("Weapon Layer", "Ability Layer", "Shield");
            // Each parkour state is given a length: 0.5 s for StepUp, 1 s for every other action.
            foreach (var action in parkour) animator.SetStateLength(action.actionType.ToString(), action.actionType == ParkourActionType.StepUp ? 0.5f : 1f);
            root.AddComponent<AnimatorDriver>();
            root.AddComponent<MovementController>();
            Set(root.AddComponent<JumpController>(), "isCanMove", true);
            root.AddComponent<SwimController>();
            // Each player gets its own list, though the action objects in it are shared.
            Set(root.AddComponent<ParkourController>(), "parkourActions", new List<ParkourActionSO>(parkour));
            Set(root.AddComponent<StatusEffectController>(), "floatingText", floatingText.gameObject);
            var blip = root.AddComponent<MinimapBlip>();
            Set(blip, "iconSprite", new Sprite());
            Set(blip, "defaultColor", team == Team.TeamA ? TeamAColor : TeamBColor);
            root.AddComponent<PlayerBountyTracker>();
            root.AddComponent<PlayerRewardManager>();

            Set(player, "playerTeam", team);
            Set(player, "destroyVfxPrefab", deathVfx);
            Set(player, "mapIconPrefab", mapIcon.transform);
            Set(player, "myPlayerColor", OwnColor);
            Set(player, "teamColor", team == Team.TeamA ? TeamAColor : TeamBColor);
            // Above the head, so the aim through the screen centre clears the body whichever way the camera turns.
            player.CamPivot = Point("CamPivot", root.transform, new Vector3(0f, 2.5f, 0f));
            // The body material is tinted with the team colour.
            Set(player, "meshRenderer", Model<SkinnedMeshRenderer>(root.transform, new Material { name = "Body", color = team == Team.TeamA ? TeamAColor : TeamBColor }));
            Set(player, "matInd", 0);
            Set(player, "damageWaitTime", 0.2f);
            Set(player, "damageColor", Color.red);

            // Every player carries all five weapons and the shield. The character's kind only
            // decides, through start, which weapon starts equipped.
            var weapons = root.AddComponent<WeaponManager>();
            var sword = Weapon<SwordWeapon>(root.transform, "Sword", WeaponType.Sword, weapon);
            Melee(sword);
            var dagger = Weapon<DaggerWeapon>(root.transform, "Dagger", WeaponType.Dagger, weapon);
            Melee(dagger);
            // The dagger in the other hand: the slot's second part, which takes the heavy attack.
            var offHandDagger = Weapon<DaggerWeapon>(root.transform, "OffHandDagger", WeaponType.Dagger, weapon);
            // Mirrors the default x of 0.3 to the left side.
            offHandDagger.transform.localPosition = new Vector3(-0.3f, 1.4f, 0.5f);
            Melee(offHandDagger);
            var crossbow = Weapon<CrossbowWeapon>(root.transform, "Crossbow", WeaponType.Crossbow, weapon);
            crossbow.firePoint = Point("firePoint", crossbow.transform, new Vector3(0f, 0f, 0.6f));
            crossbow.arrow = Object("arrow", crossbow.transform);
            crossbow.arrow.SetActive(false);
            crossbow.projectilePrefab = bolt;
            // The crossbow's own effect layers are single effects, unlike the bolt's per-team
            // pairs.
            foreach (var layer in new[] { "vfxLayer1", "vfxLayer2", "vfxLayer3" }) Set(crossbow, layer, Effect(layer, crossbow.transform));
            var thrown = Weapon<ChakramWeapon>(root.transform, "Chakram", WeaponType.Chakram, weapon);
            thrown.firePoint = Point("firePoint", thrown.transform, new Vector3(0f, 0f, 0.6f));
            thrown.projectilePrefab = chakram;
            var mines = Weapon<LandmineWeapon>(root.transform, "Landmine", WeaponType.Landmine, weapon);
            Set(mines, "landminePrefab", mine);
            // The sword slot is bought for every kind. For Ranged, the Sword is bought but not
            // equipped, the Crossbow is bought and equipped, and the Dagger, Chakram and Landmine
            // are neither.
            Set(weapons, "weaponSlots", new List<WeaponSlot>
            {
                Slot("Sword", sword, 20f, 100, true, weapon), Slot("Dagger", dagger, 12f, 80, false, weapon, offHandDagger),
                Slot("Crossbow", crossbow, 15f, 150, false, weapon), Slot("Chakram", thrown, 12f, 150, false, weapon),
                Slot("Landmine", mines, 40f, 200, false, weapon),
            });
            // The shield slot is held apart from weaponSlots, with 0 damage and a cost of 100. No
            // kind starts with it, so it starts unbought.
            Set(weapons, "shield", Slot("Shield", Weapon<ShieldWeapon>(root.transform, "Shield", WeaponType.Shield, weapon), 0f, 100, false, weapon));
            Set(weapons, "isCanAttack", true);
            Set(weapons, "floatingTextPrefab", floatingText.gameObject);

            var abilities = root.AddComponent<AbilityManager>();
            abilities.Bow = Object("Bow", root.transform);
            // The bow and its arrow start hidden.
            abilities.Bow.SetActive(false);
            abilities.Arrow = Object("Arrow", abilities.Bow.transform);
            abilities.Arrow.SetActive(false);
            abilities.FirePoint = Point("FirePoint", root.transform, new Vector3(0f, 1.5f, 1f));
            // Slot 0 is always invisibility; slot 1 is the kind's own ability.
            Set(abilities, "abilityDatas", new List<AbilityData> { invisibility, ability });
            players.Add(player);
        }
        return players;
    }

    /// <summary>The shop menu and the inventory under the canvas (hidden until opened), and the popup prefab as the resource "Popup/Popup".</summary>
    private static void WeaponUi(UIController ui, Transform canvas)
    {
        var shop = Rect("shopMenu", canvas).AddComponent<ShopMenu>();
        Set(shop, "weaponCardPrefab", Card<WeaponCard>("buyButton", "status", "Buy", nameof(WeaponCard.OnClickBuy)));
        Set(shop, "abilityCardPrefab", Card<AbilityCard>("buyButton", "status", "Buy", nameof(AbilityCard.OnClickBuy)));
        Set(shop, "weaponContent", Rect("weaponContent", shop.transform).transform);
        // The shop stays hidden until something opens it.
        shop.gameObject.SetActive(false);
        Set(ui, "shopMenu", shop);

        var inventory = Rect("inventory", canvas).AddComponent<Inventory>();
        // Inventory cards use an equipButton whose label fills equipText and whose click calls
        // Equip.
        Set(inventory, "weaponCardPrefab", Card<InventoryWeaponCard>("equipButton", "equipText", "Equip", nameof(InventoryWeaponCard.Equip)));
        Set(inventory, "weaponContent", Rect("weaponContent", inventory.transform).transform);
        var reward = Rect("InventoryReward", null, prefab: true).AddComponent<InventoryReward>();
        Set(reward, "rewardText", Text("rewardText", reward));
        Set(reward, "timerText", Text("timerText", reward));
        Set(inventory, "rewardPrefab", reward);
        Set(inventory, "rewardContent", Rect("rewardContent", inventory.transform).transform);
        // Bound to this instance's OnClickLeave; the inventory is a scene object, not a prefab.
        Button("leaveButton", inventory, "Leave", inventory.OnClickLeave);
        inventory.gameObject.SetActive(false);
        Set(ui, "inventory", inventory);

        var popup = Rect("Popup", null, prefab: true).AddComponent<Popup>();
        Set(popup, "title", Text("title", popup));
        Set(popup, "message", Text("message", popup));
        foreach (var answer in new[] { "yes", "no" })
        {
            // Not wired here: ShowPopup adds each button's call.
            var button = Button(answer + "Button", popup, "");
            var label = button.GetComponentInChildren<TMP_Text>();
            // The label is renamed yesText or noText, after the Popup field it fills.
            label.name = answer + "Text";
            Set(popup, answer + "Button", button);
            Set(popup, answer + "Text", label);
        }
        // Registered under the path that code asks Resources for.
        Resources.Register("Popup/Popup", popup.gameObject);
    }

    /// <summary>A weapon on its own child object (Initialize shows or hides that object), equipped at start if it is the character's weapon.</summary>
    private static T Weapon<T>(Transform root, string name, WeaponType type, WeaponType start) where T : WeaponBase
    {
        var weapon = Object(name, root).AddComponent<T>();
        // Every weapon starts on the right side at chest height, in front of the player.
        weapon.transform.localPosition = new Vector3(0.3f, 1.4f, 0.5f);
        weapon.weaponName = name;
        weapon.weaponType = type;
        // Only the weapon matching start begins equipped. No kind starts with the Dagger, Landmine
        // or Shield, so those always begin unequipped.
        weapon.startEquipped = type == start;
        weapon.equipDuration = 0.2f;
        weapon.unequipDuration = 0.2f;
        return weapon;
    }

    /// <summary>A sword's or dagger's trigger hitbox in front of the player and its swing effect.</summary>
    private static void Melee(WeaponBase weapon)
    {
        var hitbox = Object("Hitbox", weapon.transform).AddComponent<MeleeHitbox>();
        // With the weapon at (0.3, 1.4, 0.5), this offset puts the hitbox at (0, 1, 1) on the
        // player: centred, 1 up and 1 in front. The off-hand dagger's hitbox lands at (-0.6, 1,
        // 1).
        hitbox.transform.localPosition = new Vector3(-0.3f, -0.4f, 0.5f);
        var box = hitbox.gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(1.2f, 1.2f, 1.5f);
        // The hitbox hold time is 0.3 s, and the swing effect waits 0.1 s.
        Set(hitbox, "hold", 0.3f);
        Set(weapon, "hitbox", hitbox);
        Set(weapon, "vfxDelay", 0.1f);
        Set(weapon, "vfx", Effect("vfx", weapon.transform));
    }

    private static WeaponSlot Slot(string name, WeaponBase weapon, float damage, int cost, bool purchased, WeaponType start, WeaponBase heavy = null)
    {
        var slot = new WeaponSlot { weaponName = name, weaponType = weapon.weaponType };
        Set(slot, "icon", new Texture());
        Set(slot, "damage", damage);
        Set(slot, "cost", cost);
        // Bought when asked or when it is the start weapon; equipped only when it is the start
        // weapon.
        Set(slot, "isPurchased", purchased || weapon.weaponType == start);
        Set(slot, "isEquipped", weapon.weaponType == start);
        // Only the dagger slot passes a second component, the off-hand dagger.
        Set(slot, "weaponComponents", heavy == null ? new List<WeaponBase> { weapon } : new List<WeaponBase> { weapon, heavy });
        return slot;
    }

    /// <summary>A thrown weapon's projectile prefab: a body, a solid collider, the script and its hitbox.</summary>
    private static T Projectile<T>(string name) where T : MonoBehaviour
    {
        var go = Engine.Prefab(name);
        go.AddComponent<Rigidbody>();
        // A solid 0.2 by 0.2 by 0.6 collider, longest along z.
        go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.6f);
        var projectile = go.AddComponent<T>();
        go.AddComponent<ProjectileHitbox>();
        Model<MeshRenderer>(go.transform);
        return projectile;
    }

    /// <summary>A hidden particle effect child.</summary>
    private static ParticleSystem Effect(string name, Transform parent)
    {
        var effect = Object(name, parent).AddComponent<ParticleSystem>();
        effect.gameObject.SetActive(false);
        return effect;
    }

    /// <summary>The placeholder mesh: a child "Model" with one blank material.</summary>
    private static T Model<T>(Transform parent, Material material = null) where T : Renderer
    {
        var model = Object("Model", parent).AddComponent<T>();
        // A fresh blank material is used when none is given.
        model.materials = new[] { material ?? new Material() };
        return model;
    }

    /// <summary>A shop or inventory card prefab: icon, name and damage, and a button whose label is the status field and whose click the prefab carries.</summary>
    private static T Card<T>(string buttonName, string statusField, string label, string method) where T : MonoBehaviour
    {
        var card = Rect(typeof(T).Name, null, prefab: true).AddComponent<T>();
        Set(card, "icon", Rect("icon", card.transform).AddComponent<RawImage>());
        Set(card, "weaponName", Text("weaponName", card));
        Set(card, "weaponDamage", Text("weaponDamage", card));
        var button = Button(buttonName, card, label);
        var status = button.GetComponentInChildren<TMP_Text>();
        // The label object is renamed after the card's status field (status for shop cards,
        // equipText for inventory cards), and that field points at it.
        status.name = statusField;
        Set(card, statusField, status);
        // A persistent listener, so every card cloned from this prefab calls its own method.
        button.onClick.AddPersistentListener(card, method);
        return card;
    }
}
