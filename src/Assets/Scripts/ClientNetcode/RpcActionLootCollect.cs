/*
 * Loot pickup message; lootClientId is an int, while the collecting clientId is a byte.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionLootCollect : IRpcAction
    {
        [Key(0)] public int lootClientId;
        [Key(1)] public byte clientId;
        [IgnoreMember] public RpcAction Type => RpcAction.LootCollect;
    }
}
