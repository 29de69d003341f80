/*
 * Loot spawn message with an int id, a name string, a position, a rotation and an int value; name
 * has no initializer, so it is null until assigned.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionLootSpawn : IRpcAction
    {
        [Key(0)] public int clientId;
        [Key(1)] public string name;
        [Key(2)] public Utilities.SerializableVector3 position;
        [Key(3)] public Utilities.SerializableQuaternion rotation;
        [Key(4)] public int value;
        [IgnoreMember] public RpcAction Type => RpcAction.LootSpawn;
    }
}
