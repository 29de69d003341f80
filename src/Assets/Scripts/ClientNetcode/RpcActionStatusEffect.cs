/*
 * Status effect message for one player, with the effect type, a hit direction, a float duration
 * and an impact force, in that Key order.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionStatusEffect : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public StatusEffectType effectType;
        [Key(2)] public Utilities.SerializableVector3 hitDir;
        [Key(3)] public float duration;
        [Key(4)] public float impactForce;
        [IgnoreMember] public RpcAction Type => RpcAction.StatusEffect;
    }
}
