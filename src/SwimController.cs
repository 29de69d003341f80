using UnityEngine;

/// <summary>
/// Keeps the player at the water surface while PlayerController reports it is in water and it may
/// move.
/// </summary>
public class SwimController : MonoBehaviour
{
    [SerializeField] private bool canMove = true;

    private PlayerController playerController;
    private CharacterController cc;

    public void Initialize(PlayerController player, Animator animator, CharacterController cc)
    {
        playerController = player;
        this.cc = cc;
    }

    // After the physics ticks, so gravity applied by the movement never leaves the player under the
    // surface.
    private void LateUpdate()
    {
        if (!canMove || !playerController.IsInWater()) return;
        cc.Move(Vector3.up * (playerController.GetWaterSurfaceY() - transform.position.y));
    }

    public void CanMove(bool state)
    {
        canMove = state;
    }
}
