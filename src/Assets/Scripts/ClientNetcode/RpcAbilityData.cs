using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcAbilityData
    {
        [Key(0)] public RpcAbilityKey Key1;
        [Key(1)] public RpcAbilityKey Key2;
        [Key(2)] public RpcAbilityKey Key3;
        [Key(3)] public RpcAbilityKey Key4;
    }
}
