/*
 * Message for the chain chakram's next hop, listing the clientIds already hit; the list has no
 * initializer, so it is null on a new instance.
 */
using MessagePack;
using System.Collections.Generic;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionChainChakramNextTarget : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public byte ability;
        [Key(2)] public List<byte> allTargetsHitClientIds;
        [IgnoreMember] public RpcAction Type => RpcAction.ChainChakramNextTarget;
    }
}
