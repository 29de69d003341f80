/*
 * Throwing weapon that aims through the screen centre and spawns chakram projectiles from a
 * network message. Releasing the light attack runs the local Fire, which acts only on the local
 * player's copy. It finds a target point, computes the direction from firePoint and sends that
 * direction with the firing position to GameManager. The spawn itself happens in the Fire overload
 * that takes the received action. That overload instantiates the projectile, starts its flight and
 * gives its hitbox the owner.
 */
using Assets.Scripts.ClientNetcode;
using Unity.Cinemachine;
using UnityEngine;
using Utilities;

[DisallowMultipleComponent]
public class ChakramWeapon : WeaponBase
{
    #region Fields
    [Header("Crossbow Settings")]
    public Transform firePoint;
    public ChakramProjectile projectilePrefab;
    public float projectileSpeed = 60f;

    [Header("Damage")]
    public float baseDamage = 28f;
    public float chargedDamage = 60f;

    [Header("Charge")]
    public float maxChargeTime = 1.2f;

    [Header("Fire Rate")]
    public float fireCooldown = 0.6f;

    #endregion

    #region Functions
    #region Actions
    void Fire()
    {
        if (owner.GetPlayerType() == PlayerType.OtherPlayer)
            return;

        Camera mainCamera = Camera.main;
        if (!mainCamera)
            return;

        // Raycast from center of screen to find target point
        Vector3 targetPoint;
        // Viewport point (0.5, 0.5) is the screen centre. A hit within 2000 units gives the
        // target; otherwise a point 2000 units along the ray is used. Trigger colliders are
        // ignored.
        Ray ray = mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        RaycastHit hit;

        // If we hit something, aim at that point
        if (Physics.Raycast(ray, out hit, 2000f, ~0, QueryTriggerInteraction.Ignore))
        {
            targetPoint = hit.point;
        }
        else
        {
            // If nothing hit, aim at a point far in the direction
            targetPoint = ray.origin + ray.direction * 2000f;
        }

        // Calculate direction from fire point to target
        Vector3 directionToTarget = (targetPoint - firePoint.position).normalized;

        // Send projectile spawn data with calculated direction
        GameManager.Instance.ChakramSent(new RpcActionChakram()
        {
            clientId = (byte)owner.GetPlayerInfo().clientId,
            weaponType = this.weaponType,
            position = new SerializableVector3(firePoint.position),
            direction = new SerializableVector3(directionToTarget)
        });

    }

    public void Fire(RpcActionChakram rpcAction)
    {
        // The projectile faces the received direction and is launched at projectileSpeed; the
        // prefab is expected to carry a ProjectileHitbox for the call below.
        var proj = Instantiate(projectilePrefab, rpcAction.position.ToVector3(), Quaternion.LookRotation(rpcAction.direction.ToVector3()));
        if (proj != null)
        {
            proj.Initialize(projectileSpeed, rpcAction.direction.ToVector3(), owner);
            proj.GetComponent<ProjectileHitbox>().SetData(owner);
        }
    }
    #endregion

    #region Attack
    public override void HeavyAttackDown()
    {
    }

    public override void HeavyAttackHold()
    {
    }

    public override void HeavyAttackUp()
    {
    }

    public override void LightAttackDown()
    {
    }

    public override void LightAttackHold()
    {
    }

    public override void LightAttackUp()
    {
        Fire();
    }
    public override void ShieldUp()
    {}

    public override void ShieldDown()
    {}
    #endregion
    #endregion
}
