/*
 * Flies a thrown projectile at a set velocity, sticks it to the first thing it hits and later
 * destroys it. A weapon calls Initialize right after spawning. Initialize sets the owner, the
 * velocity and the team-coloured flight effect, and starts a lifeTime countdown that destroys the
 * object if nothing is hit. The first collision with anything but the owner freezes the body,
 * parents it to the hit transform, swaps to the hit effect and replaces the countdown with a
 * destroyDelay one. The hasHit flag is set when that second countdown starts. It blocks further
 * impacts and lets OnEnable restart the destroy after a deactivation.
 */
using System.Collections;
using Unity.Cinemachine;
using UnityEngine;


[RequireComponent(typeof(Rigidbody), typeof(Collider))]
public class ChakramProjectile : MonoBehaviour
{
    #region Fields
    [Header("Projectile")]
    public float lifeTime = 12f;
    public float destroyDelay = 1f;

    [Header("Impact")]
    public GameObject hitVFXPrefab;
    public float embedOffset = 0.01f;

    Rigidbody rb;
    Collider col;
    [SerializeField] PlayerController owner;
    bool hasHit = false;
    [SerializeField] GameObject[] projectileVfx;
    [SerializeField] GameObject[] hitVfx;
    Coroutine coroutine;
    #endregion

    #region General
    void OnEnable()
    {
        // A stuck projectile whose destroy ended with a deactivation gets it again.
        if (hasHit) coroutine = StartCoroutine(HitDestroyCoroutine(destroyDelay));
    }

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<Collider>();

        // The collider starts off and EnableCollider switches it on 0.05 s later, so nothing
        // registers a collision in the first moments after spawn.
        col.enabled = false;
        StartCoroutine(EnableCollider());

        if (rb != null)
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic; // faster collisions at high speed
    }
    #endregion

    #region Functions
    #region Lifetime Management
    public void Initialize(float speed, Vector3 direction, PlayerController ownerObj)
    {
        owner = ownerObj;
        if (rb == null) rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Set velocity directly for instant flight
            rb.linearVelocity = direction.normalized * speed;
        }

        // The owner's team value minus one picks the array slot, so team 1 uses element 0, and
        // each effect array needs one entry per team.
        projectileVfx[(int)owner.GetPlayerTeam()-1].gameObject.SetActive(true);
        hitVfx[(int)owner.GetPlayerTeam()-1].gameObject.SetActive(false);
        coroutine = StartCoroutine(AutoDestroyCoroutine(lifeTime));
    }

    IEnumerator AutoDestroyCoroutine(float t)
    {
        yield return new WaitForSeconds(t);
        if (!hasHit)
            Destroy(gameObject);
    }

    IEnumerator HitDestroyCoroutine(float t)
    {
        hasHit = true;
        yield return new WaitForSeconds(t);
        Destroy(gameObject);
    }
    #endregion
    #region Collisions
    void OnCollisionEnter(Collision collision)
    {
        PlayerController player = collision.transform.GetComponent<PlayerController>();
        if (player!=null && owner != null && player == owner)
        {
            Debug.Log("Hit Owner");
            return;
        }

        // An embedded projectile stays where it hit.
        if (hasHit) return;
        // stop motion, parent to hit object and play hit VFX
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.isKinematic = true;
            transform.SetParent(collision.transform);

            projectileVfx[(int)owner.GetPlayerTeam() - 1].gameObject.SetActive(false);
            hitVfx[(int)owner.GetPlayerTeam() - 1].gameObject.SetActive(true);
            StopCoroutine(coroutine);
            coroutine = StartCoroutine(HitDestroyCoroutine(destroyDelay));
        }
    }

    IEnumerator EnableCollider()
    {
        yield return new WaitForSeconds(0.05f);
        col.enabled = true;
    }
    #endregion
    #endregion
}
