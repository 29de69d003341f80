/*
 * A Tower that fires at the first player in its trigger list on each physics step, if that player
 * is alive and on another team. It turns its head toward the target and shoots at a fixed rate,
 * registering each bullet with GameManager.
 */
using Assets.Scripts.ClientNetcode;
using UnityEngine;

public class Turret : Tower
{
    [Header("Turret Settings")]
    public float fireRate = 1f;
    public float bulletSpeed = 20f;
    public float damage = 20f;
    public float rotationSpeed = 5f;

    [Header("Rotation Settings")]
    public Transform turretHead;

    [Header("References")]
    public Transform firePoint;
    public Bullet bulletPrefab;
    public ParticleSystem[] muzzleFlashes;

    private float fireCooldown;

    [SerializeField] private Quaternion targetRot;
    [SerializeField] private byte bulletFired;

    private void FixedUpdate()
    {
        if (players.Count > 0)
        {
            if (players[0].IsDead())
            {
                players.Remove(players[0]);
                return;
            }

            if(players[0].GetPlayerTeam() == this.GetTeam())
            {
                return;
            }

            RotateTowardsTarget();

            if (fireCooldown <= 0f)
            {
                Shoot();
                // The cooldown is the inverse of the rate, so a fireRate of 2 gives one shot every
                // 0.5 s.
                fireCooldown = 1f / fireRate;
            }
        }

        // Keeps counting down while there is no target, so the first shot at a newly arrived
        // target comes at once.
        fireCooldown -= Time.fixedDeltaTime;
    }

    public void RotateTowardsTarget()
    {

        Vector3 dir = players[0].transform.position - turretHead.position;
        // Flattened so the head only turns about the vertical axis; a target straight above or
        // below gives a zero vector and no turn.
        dir.y = 0;
        if (dir == Vector3.zero) return;

        Quaternion targetRot = Quaternion.LookRotation(dir);
        // With rotationSpeed 5 and a 0.02 s step, each step covers a tenth of the remaining angle.
        turretHead.rotation = Quaternion.Slerp(
            turretHead.rotation,
            targetRot,
            rotationSpeed * Time.fixedDeltaTime
        );
    }

    public void Shoot()
    {
        // This is a byte, so the bullet id wraps from 255 back to 0.
        bulletFired++;
        Bullet bullet = Instantiate(bulletPrefab, firePoint.position, firePoint.rotation);

        GameManager.Instance.SetTurretBullets(bullet);

        bullet.SetData(bulletFired, GetClientId(), damage, GetTeam());
      
        bullet.GetRigidbody().linearVelocity = firePoint.forward * bulletSpeed;

        foreach(var flash in muzzleFlashes)
        {
            flash.Play();
        }
    }
}
