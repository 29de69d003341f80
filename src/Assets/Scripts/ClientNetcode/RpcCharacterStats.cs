/*
 * Stats record for one character, listed inside RpcActionSyncServerInfo; its speed, acceleration
 * and rotation fields match MovementController's setters, and attackType is a plain string.
 */
using MessagePack;

namespace Assets.Scripts.ClientNetcode
{
    [MessagePackObject]
    public class RpcCharacterStats
    {
        [Key(0)] public string id;
        [Key(1)] public float health;
        [Key(2)] public float walkSpeed;
        [Key(3)] public float strafeSpeed;
        [Key(4)] public float sprintSpeed;
        [Key(5)] public float acceleration;
        [Key(6)] public float deceleration;
        [Key(7)] public float rotationSpeed;
        [Key(8)] public float jumpHeight;
        [Key(9)] public string attackType;
    }
}
