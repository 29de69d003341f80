/*
 * Jump contract: initialize, Tick with jump input, then read grounded state and vertical velocity.
 */
using UnityEngine;

public interface IJump
{
    bool IsGrounded { get; }
    void Initialize(PlayerController player, CharacterController cc);
    void Tick(bool jumpPressed);
    float GetVerticalVelocity();
}
