using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionAbilityPurchase : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public byte ability;
        [IgnoreMember] public RpcAction Type => RpcAction.AbilityPurchase;
    }
}
