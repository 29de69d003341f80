/*
 * Defines the client netcode message vocabulary: IRpcAction lets code holding only the interface
 * learn which RpcAction a message is, and RpcAction is a ushort-backed enum whose explicit numbers
 * identify each action.
 */
namespace Assets.Scripts.ClientNetcode
{
    public interface IRpcAction
    {
        RpcAction Type { get; }
    }

    /// <summary>
    /// Each value fits in two bytes, and the numbers are fixed by hand, so a new member needs an
    /// unused number and renumbering an existing one changes what that number means.
    /// </summary>
    public enum RpcAction : ushort
    {
        SendPing = 1,
        StartGame = 2,
        PlayerRemove = 3,
        PlayerDead = 4,
        PlayerRespawn = 5,
        GameOver = 6,
        ServerTick = 7,
        PlayerMove = 8,
        AbsolutePlayerTransform = 9,
        PlayerHealth = 10,
        PlayerSpirit = 11,
        PlayerJumpDown = 12,
        PlayerJumpHold = 13,
        PlayerJumpUp = 14,
        /// <summary>
        /// Numbers 15 and 16 are unused; the sequence jumps from PlayerJumpUp at 14 to 17.
        /// </summary>
        LightAttackDown = 17,
        LightAttackHold = 18,
        LightAttackUp = 19,
        HeavyAttackDown = 20,
        HeavyAttackHold = 21,
        HeavyAttackUp = 22,
        ShieldUp = 23,
        ShieldDown = 24,
        PrimaryAbilityDown = 25,
        PrimaryAbilityHold = 26,
        PrimaryAbilityUp = 27,
        SecondryAbilityDown = 28,
        SecondryAbilityHold = 29,
        SecondryAbilityUp = 30,
        WeaponSwitch = 31,
        WeaponPurchase = 32,
        AbilityPurchase = 33,
        LootSpawn = 34,
        LootCollect = 35,
        TowerSpawn = 36,
        TowerDestroy = 37,
        TowerBuy = 38,
        TurretRotation = 39,
        TurretBullet = 40,
        TowerHealth = 41,
        BountyAdd = 42,
        BountyRemove = 43,
        RewardAdd = 44,
        RewardRemove = 45,
        MapOrderAdd = 46,
        MapOrderRemove = 47,
        /// <summary>
        /// These action codes differ from WeaponType, where Dagger is 1, so the two enums cannot be
        /// converted into each other by value.
        /// </summary>
        Dagger = 48,
        DualDaggers = 49,
        Sword = 50,
        Crossbow = 51,
        Chakram = 52,
        PlaceLandmine = 53,
        DestroyLandmine = 54,
        InvisibleAbility = 55,
        ChainChakramAbility = 56,
        ChainChakramNextTarget = 57,
        ArrowRainAbility = 58,
        StatusEffect = 59,
        ParkourAction = 60,
        JumpAction = 61,
        LatencyCheck = 62,
        SyncServerInfo = 63,
        Ready = 64,
        RequestGameOver = 65,
    }
}
