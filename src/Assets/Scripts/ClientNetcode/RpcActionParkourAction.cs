/*
 * Parkour move message with the sender, the ParkourActionType and a position, serialized in Key
 * order 0 to 2.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionParkourAction : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public ParkourActionType actionType;
        [Key(2)] public Utilities.SerializableVector3 position;
        [IgnoreMember] public RpcAction Type => RpcAction.ParkourAction;
    }
}
