using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionBountyAdd : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public BountyTaskType bountyType;
        [Key(2)] public int bountyTaskValue;
        [Key(3)] public long bountyTaskDurationTick;
        [Key(4)] public RpcActionRewardAdd reward;
        [IgnoreMember] public RpcAction Type => RpcAction.BountyAdd;
    }
}
