/*
 * Start-of-game message for one client with its tower type, the player's and the tower's positions
 * and rotations, and gameOverTick and gameDurationMinutes as a long tick and a float count of
 * minutes.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcActionGameStart : IRpcAction
    {
        [Key(0)] public byte clientId;
        [Key(1)] public TowerType towerType;
        [Key(2)] public Utilities.SerializableVector3 playerPosition;
        [Key(3)] public Utilities.SerializableVector3 towerPosition;
        [Key(4)] public Utilities.SerializableQuaternion playerRotation;
        [Key(5)] public Utilities.SerializableQuaternion towerRotation;
        [Key(6)] public long gameOverTick;
        [Key(7)] public float gameDurationMinutes;
        [IgnoreMember] public RpcAction Type => RpcAction.StartGame;
    }
}
