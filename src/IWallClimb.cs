/*
 * Wall climb contract: TryClimb takes a forward direction and returns a success flag, and
 * IsClimbing reports state.
 */
using UnityEngine;

public interface IWallClimb
{
    void Initialize(Transform playerTransform, CharacterController cc);
    void Tick();
    bool TryClimb(Vector3 forward);
    bool IsClimbing { get; }
}
