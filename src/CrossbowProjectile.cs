/*
 * Runs a crossbow bolt through gravity-affected flight, sticking to the first thing it hits, and
 * removal. Initialize sets the owner and velocity, shows the two flight effect layers for the
 * owner's team and starts a lifeTime countdown that destroys an unstuck bolt. The first collision
 * with anything other than the owner freezes the bolt and parents it to the hit object. It also
 * shakes the camera for the local player's own shots, switches to the third effect layer and
 * replaces the countdown with a one-second destroy. hasHit and hitTime are set when that destroy
 * starts; they block further impacts and let OnEnable decide how to resume after deactivation.
 */
using System.Collections;
using Unity.Cinemachine;
using UnityEngine;


[RequireComponent(typeof(Rigidbody), typeof(Collider))]
public class CrossbowProjectile : MonoBehaviour
{
    #region Fields
    [Header("Projectile")]
    public float lifeTime = 12f;

    [Header("Impact")]
    public GameObject hitVFXPrefab;
    [SerializeField] ParticleSystem[] vfxLayer1;
    [SerializeField] ParticleSystem[] vfxLayer2;
    [SerializeField] ParticleSystem[] vfxLayer3;
    /// <summary>
    /// Optional: the impact shake is skipped when this is unset.
    /// </summary>
    [SerializeField] CinemachineImpulseSource cameraShake;
    public float embedOffset = 0.01f;

    Rigidbody rb;
    Collider col;
    [SerializeField] PlayerController owner;
    bool hasHit = false;
    float hitTime;
    Coroutine coroutine;
    #endregion

    #region General
    private void OnEnable()
    {
        // Once stuck it follows its parent. If re-enabled more than lifeTime after the hit, it is
        // destroyed at once; otherwise the destroy that deactivation ended starts again.
        if (hasHit && (Time.time - hitTime)>lifeTime)
        {
            Destroy(gameObject);
        }
        else if (hasHit)
        {
            coroutine = StartCoroutine(HitDestroyCoroutine(1));
        }
    }
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<Collider>();

        col.enabled = false;
        StartCoroutine(EnableCollider());

        if (rb != null)
            rb.useGravity = true;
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
        // Velocity is direction times speed with no normalising here, so the bolt's speed depends
        // on the length of the vector passed in.
        if (rb != null)
        {
            // Set velocity directly for instant flight
            rb.linearVelocity = direction * speed;
        }
        // Each effect array holds one particle system per team, indexed by team value minus one.
        // StopVFX first clears all three layers, so only layers 1 and 2 play in flight.
        StopVFX();
        vfxLayer1[(int)owner.GetPlayerTeam()-1].gameObject.SetActive(true);
        vfxLayer1[(int)owner.GetPlayerTeam() - 1].Play();
        vfxLayer2[(int)owner.GetPlayerTeam() - 1].gameObject.SetActive(true);
        vfxLayer2[(int)owner.GetPlayerTeam() - 1].Play();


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
        // The flag is set here rather than at the collision, so it is also true when OnEnable
        // restarts this coroutine, and hitTime is refreshed on every start.
        hasHit = true;
        hitTime = Time.time;
        yield return new WaitForSeconds(t);
        Destroy(gameObject);
    }

    void StopVFX()
    {
        vfxLayer1[(int)owner.GetPlayerTeam() - 1].gameObject.SetActive(false);
        vfxLayer2[(int)owner.GetPlayerTeam() - 1].gameObject.SetActive(false);
        vfxLayer3[(int)owner.GetPlayerTeam() - 1].gameObject.SetActive(false);

        vfxLayer1[(int)owner.GetPlayerTeam() - 1].Stop();
        vfxLayer2[(int)owner.GetPlayerTeam() - 1].Stop();
        vfxLayer3[(int)owner.GetPlayerTeam() - 1].Stop();
    }
    #endregion
    #region Collisions
    void OnCollisionEnter(Collision collision)
    {
        PlayerController player = collision.transform.GetComponent<PlayerController>();
        if (player !=null && owner != null && player == owner)
        {
            Debug.Log("Hit Owner");
            return;
        }

        // A stuck bolt stays where it hit.
        if (hasHit) return;
        // stop motion, parent to hit object and play hit VFX
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.isKinematic = true;
            transform.SetParent(collision.transform);
            // Only the shooter's own client shakes its camera; copies of other players' bolts show
            // just the impact effect.
            if (owner.GetPlayerType() == PlayerType.OurPlayer && cameraShake!=null)
            {
                cameraShake.GenerateImpulse();
            }

            StopVFX();
            vfxLayer3[(int)owner.GetPlayerTeam() - 1].gameObject.SetActive(true);
            vfxLayer3[(int)owner.GetPlayerTeam() - 1].Play();
            StopCoroutine(coroutine);
            coroutine = StartCoroutine(HitDestroyCoroutine(1));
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
