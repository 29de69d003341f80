/*
 * Tower destruction message with the tower's byte id, the acting clientId, the tower type and the
 * tower's position and rotation.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionTowerDestroy : IRpcAction
    {
        [Key(0)] public byte towerClientId;
        [Key(1)] public byte clientId;
        [Key(2)] public TowerType towerType;
        [Key(3)] public Utilities.SerializableVector3 position;
        [Key(4)] public Utilities.SerializableQuaternion rotation;
        [IgnoreMember] public RpcAction Type => RpcAction.TowerDestroy;
    }
}
