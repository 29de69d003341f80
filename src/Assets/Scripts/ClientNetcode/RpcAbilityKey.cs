using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcAbilityKey
    {
        [Key(0)] public float value;
        [Key(1)] public string description;
    }
}
