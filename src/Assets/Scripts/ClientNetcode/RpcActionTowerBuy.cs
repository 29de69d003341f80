/*
 * Tower purchase message with the tower's byte id, the buying client, the tower type, the team and
 * an int cost.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionTowerBuy : IRpcAction
    {
        [Key(0)] public byte towerClientId;
        [Key(1)] public byte clientId;
        [Key(2)] public TowerType towerType;
        [Key(3)] public Team teamType;
        [Key(4)] public int cost;
        [IgnoreMember] public RpcAction Type => RpcAction.TowerBuy;
    }
}
