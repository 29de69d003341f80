using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcAbilityItem
    {
        [Key(0)] public string abilityName;
        [Key(1)] public RpcAbilityData abilityData;
    }
}
