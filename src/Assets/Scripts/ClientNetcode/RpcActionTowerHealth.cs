/*
 * Tower health update with the tower's byte id (towerClient), a float health value and its
 * HealthType.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionTowerHealth : IRpcAction
    {
        [Key(0)] public byte towerClient;
        [Key(1)] public float health;
        [Key(2)] public HealthType healthType;
        [IgnoreMember] public RpcAction Type => RpcAction.TowerHealth;
    }
}
