/*
 * Tower spawn message with a byte id, the tower type, the team, and the position and rotation,
 * serialized in Key order 0 to 4.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionTowerSpawn : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public TowerType towerType;
        [Key(2)] public Team teamType;
        [Key(3)] public Utilities.SerializableVector3 position;
        [Key(4)] public Utilities.SerializableQuaternion rotation;
        [IgnoreMember] public RpcAction Type => RpcAction.TowerSpawn;
    }
}
