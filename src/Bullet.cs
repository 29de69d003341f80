/*
 * A turret-fired projectile that lives at most lifeTime seconds: either the timer in
 * DestroyWithDelay or any trigger contact unregisters it from GameManager and then destroys it.
 * Turret fills in its ids, damage and team through SetData right after spawning it, and reads its
 * Rigidbody through GetRigidbody to set its velocity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour
{
    [SerializeField] private int bulletClientId;
    [SerializeField] private int turretClientId;
    [SerializeField] private float damage;
    [SerializeField] float lifeTime = 5;
    [SerializeField] private Rigidbody rb;
    private Team team;

    public void SetData(int bulletClientId, int turretClientId, float dmg, Team team)
    {
        this.bulletClientId = bulletClientId;
        this.turretClientId = turretClientId;
        this.team = team;
        this.damage = dmg;
    }

    private void Start()
    {
        StartCoroutine(DestroyWithDelay());
    }
    /// <summary>
    /// Any trigger contact removes the bullet from GameManager and destroys it.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        GameManager.Instance.RemoveTurretBullets(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// If the serialized reference is empty, the Rigidbody is looked up once and cached for later
    /// calls.
    /// </summary>
    public Rigidbody GetRigidbody()
    {
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
        return rb;
    }

    /// <summary>
    /// Started from Start; destroying the object on an earlier trigger hit ends this coroutine
    /// along with it.
    /// </summary>
    IEnumerator DestroyWithDelay()
    {
        yield return new WaitForSeconds(lifeTime);
        GameManager.Instance.RemoveTurretBullets(this);
        Destroy(gameObject);
    }

    public int GetBulletClientId()
    {
        return bulletClientId;
    }
    public int GetTurretClientId()
    {
        return turretClientId;
    }
}
