/*
 * Latency check message that pairs a server tick with a timestamp, both stored as 64-bit longs.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionLatencyCheck : IRpcAction
    {
        [Key(0)] public long serverTick;
        [Key(1)] public long timestamp;
        [IgnoreMember] public RpcAction Type => RpcAction.LatencyCheck;
    }
}
