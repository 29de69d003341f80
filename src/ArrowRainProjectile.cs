using UnityEngine;

/// <summary>
/// Arrow shot by ArrowRainAbility. It flies along the sent direction and removes itself on its
/// first hit that is not its owner, or after lifeTime if it never hits.
/// </summary>
[RequireComponent(typeof(Rigidbody), typeof(Collider))]
public class ArrowRainProjectile : MonoBehaviour
{
    public float speed = 60f;
    public float lifeTime = 12f;

    [SerializeField] PlayerController owner;

    public void Initialize(PlayerController ownerObj, Vector3 direction)
    {
        owner = ownerObj;
        GetComponent<Rigidbody>().linearVelocity = direction.normalized * speed;
        Destroy(gameObject, lifeTime);
    }

    void OnCollisionEnter(Collision collision)
    {
        PlayerController player = collision.transform.GetComponent<PlayerController>();
        if (player != null && owner != null && player == owner)
        {
            return;
        }

        Destroy(gameObject);
    }
}
