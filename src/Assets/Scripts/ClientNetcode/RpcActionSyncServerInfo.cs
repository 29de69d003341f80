/*
 * Bundles the server's inventory item, building and character stats lists into one message; each
 * list has no initializer and is null on a new instance.
 */
using MessagePack;
using System.Collections.Generic;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionSyncServerInfo : IRpcAction
    {
        [Key(0)] public List<RpcInventoryItem> inventory;
        [Key(1)] public List<RpcBuildingItem> buildings;
        [Key(2)] public List<RpcCharacterStats> characters;
        [IgnoreMember] public RpcAction Type => RpcAction.SyncServerInfo;
    }
}
