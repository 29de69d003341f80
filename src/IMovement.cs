/*
 * Movement contract set up with player, animator, controller and jump controller; Camera defaults
 * to null; Tick takes move and sprint.
 */
using UnityEngine;

public interface IMovement
{
    Vector3 Velocity { get; }
    bool IsMoving { get; }
    void Initialize(PlayerController player, Animator animator, CharacterController cc, JumpController jumpController, Camera cam = null);
    void Tick(Vector2 move, bool sprint);
}
