/*
 * Crossbow held by a player: pressing the light attack readies an aimed shot, holding keeps it
 * ready and releasing fires. Pressing shows the weapon and the loaded arrow, enters the movement
 * controller's aiming state and restarts the weapon's first two effect layers. Releasing leaves
 * aiming, hides the arrow and calls the local Fire. That Fire runs only for the local player, aims
 * through the screen centre and sends the shot to GameManager. The overload taking the received
 * action then spawns the CrossbowProjectile and binds its owner. Heavy attack and shield hooks do
 * nothing.
 */
using UnityEngine;
using Assets.Scripts.ClientNetcode;
using Utilities;

[DisallowMultipleComponent]
public class CrossbowWeapon : WeaponBase
{
    #region Fields
    [Header("Crossbow Settings")]
    public Transform firePoint;
    public GameObject arrow;
    public CrossbowProjectile projectilePrefab;
    public float projectileSpeed = 60f;

    [Header("Damage")]
    public float baseDamage = 28f;
    public float chargedDamage = 60f;

    [Header("Charge")]
    public float maxChargeTime = 1.2f;

    [Header("Fire Rate")]
    public float fireCooldown = 0.6f;


    [SerializeField] ParticleSystem vfxLayer1;
    [SerializeField] ParticleSystem vfxLayer2;
    [SerializeField] ParticleSystem vfxLayer3;
    #endregion

    #region Functions
    /// <summary>
    /// Only defers to WeaponBase's setup.
    /// </summary>
    public override void Initialize(PlayerController owner, Animator animator)
    {
        base.Initialize(owner, animator);
        
    }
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
        Ray ray = mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        RaycastHit hit;

        // Aims at the first non-trigger surface within 2000 units of the screen centre, or at the
        // point 2000 units down the ray when nothing is hit. The bolt then leaves firePoint
        // towards whatever sits at the screen centre rather than along the camera axis.
        if (Physics.Raycast(ray, out hit, 2000f, ~0, QueryTriggerInteraction.Ignore))
        {
            targetPoint = hit.point;
        }
        else
        {
            targetPoint = ray.origin + ray.direction * 2000f;
        }

        Vector3 directionToTarget = (targetPoint - firePoint.position).normalized;

        // Create RPC action for crossbow firing
        GameManager.Instance.CrossbowSent(new RpcActionCrossbow()
        {
            clientId = (byte)owner.GetPlayerInfo().clientId,
            weaponType = this.weaponType,
            position = new SerializableVector3(firePoint.position),
            direction = new SerializableVector3(directionToTarget)
        });
    }

    public void Fire(RpcActionCrossbow rpcAction)
    {
        var proj = Instantiate(projectilePrefab, rpcAction.position.ToVector3(), Quaternion.LookRotation(rpcAction.direction.ToVector3()));
        if (proj != null)
        {
            // Speed comes from this weapon's projectileSpeed, not from the message; the prefab is
            // expected to carry a ProjectileHitbox.
            proj.Initialize(projectileSpeed, rpcAction.direction.ToVector3(), owner);
            proj.GetComponent<ProjectileHitbox>().SetData(owner);
        }

    }

    void StopVFX()
    {
        // Unlike CrossbowProjectile's per-team arrays, these are single particle systems on the
        // weapon itself.
        vfxLayer1.gameObject.SetActive(false);
        vfxLayer2.gameObject.SetActive(false);
        vfxLayer3.gameObject.SetActive(false);
        vfxLayer1.Stop();
        vfxLayer2.Stop();
        vfxLayer3.Stop();
    }
    #endregion
    #region Attack
    public override void LightAttackDown()
    {
        // Show the crossbow model when player holds LMB to ready yourself
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        if (owner && owner.GetMovementController())
            owner.GetMovementController().SetAiming(true);

        arrow.SetActive(true);
        StopVFX();
        vfxLayer1.gameObject.SetActive(true);
        vfxLayer1.Play();
        vfxLayer2.gameObject.SetActive(true);
        vfxLayer2.Play();
    }

    public override void LightAttackHold()
    {
        // Player holds LMB to prepare the shot
        if(owner && owner.GetMovementController() && !owner.GetMovementController().IsAiming)
            owner.GetMovementController().SetAiming(true);

        // Keeps the loaded arrow visible on every hold call; aiming is re-entered above only if it
        // was cleared during the hold.
        arrow.SetActive(true);

    }

    public override void LightAttackUp()
    {
        // Turn off aiming and fire the projectile
        if (owner && owner.GetMovementController())
            owner.GetMovementController().SetAiming(false);

        // Aiming ends and the arrow is hidden before Fire sends the shot.
        arrow.SetActive(false);
        Fire();
        
    }
    public override void HeavyAttackDown()
    { }
    public override void HeavyAttackHold()
    {}

    public override void HeavyAttackUp()
    {}

    public override void ShieldUp()
    {}

    public override void ShieldDown()
    {}
    #endregion
    #endregion
}
