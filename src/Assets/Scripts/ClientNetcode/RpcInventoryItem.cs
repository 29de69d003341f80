/*
 * Inventory item record listed inside RpcActionSyncServerInfo, with int stats and costs and a
 * nested list of RpcAbilityItem; abilities has no initializer and is null until assigned.
 */
using MessagePack;
using System.Collections.Generic;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcInventoryItem
    {
        [Key(0)] public string id;
        [Key(1)] public string name;
        [Key(2)] public int attack;
        [Key(3)] public int health;
        [Key(4)] public int range;
        [Key(5)] public int duration;
        [Key(6)] public int round;
        [Key(7)] public int storageCost;
        [Key(8)] public int purchaseCost;
        [Key(9)] public bool isActive;
        [Key(10)] public List<RpcAbilityItem> abilities;
    }
}
