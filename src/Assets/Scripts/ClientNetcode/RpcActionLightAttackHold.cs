/*
 * Message for the light attack's Hold phase; the serialized payload is just the sender's clientId.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionLightAttackHold : IRpcAction
    {
        [Key(0)] public byte clientId;
        [IgnoreMember] public RpcAction Type => RpcAction.LightAttackHold;
    }
}
