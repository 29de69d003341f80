using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionArrowRainAbility : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public byte ability;
        [Key(2)] public Utilities.SerializableVector3 position;
        [Key(3)] public Utilities.SerializableVector3 direction;
        [IgnoreMember] public RpcAction Type => RpcAction.ArrowRainAbility;
    }
}
