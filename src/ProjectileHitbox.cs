/*
 * Holds the owning PlayerController set through SetData. On each collision, it reads the
 * PlayerController on the hit object and returns early when that is the owner.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ProjectileHitbox : MonoBehaviour
{
    [SerializeField]
    private PlayerController owner;
    public void SetData(PlayerController playerController)
    {
        owner = playerController;
    }

    void OnCollisionEnter(Collision collision)
    {
        var hitObj = collision.transform.GetComponent<PlayerController>();
        // The owner comparison runs only when the hit object has a PlayerController and an owner
        // has been set.
        if (hitObj != null && owner != null)
        {
            if (hitObj == owner) 
            {
                return; 
            }
        }
    }
}
