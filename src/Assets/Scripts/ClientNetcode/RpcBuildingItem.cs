/*
 * Stats record for one building, listed inside RpcActionSyncServerInfo; it does not implement
 * IRpcAction and has no Type member.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcBuildingItem
    {
        [Key(0)] public string id;
        [Key(1)] public string name;
        [Key(2)] public float health;
        [Key(3)] public float attack;
        [Key(4)] public float bulletSpeed;
        [Key(5)] public float fireRate;
        [Key(6)] public int storage;
        [Key(7)] public int level;
        [Key(8)] public bool isActive;
    }
}
