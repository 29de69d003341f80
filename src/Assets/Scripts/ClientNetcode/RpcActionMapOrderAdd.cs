/*
 * Map order message naming the ordering client and the source and target towers, with an
 * RpcActionRewardAdd serialized inside it.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionMapOrderAdd : IRpcAction
    {
        [Key(0)] public byte orderGiverClient;
        [Key(1)] public byte fromTowerClient;
        [Key(2)] public byte toTowerClient;
        [Key(3)] public RpcActionRewardAdd reward;
        [IgnoreMember] public RpcAction Type => RpcAction.MapOrderAdd;
    }
}
