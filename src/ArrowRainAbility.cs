/*
 * Implements an aimed bow shot. Holding the Secondry input turns on aiming and shows the owner's
 * bow and arrow; releasing it hides them and fires. The private Fire aims from the fire point
 * toward whatever the screen centre looks at, then passes a message with client id, ability index,
 * origin and direction to GameManager. The public Fire(rpcAction) spawns the prefab from such a
 * message and initializes its ArrowRainProjectile. Primary input does nothing.
 */
using Assets.Scripts.ClientNetcode;
using UnityEngine;
using Utilities;

public class ArrowRainAbility : Ability
{
    [SerializeField]
    private Transform firePoint;

    public ArrowRainAbility(AbilityData d, PlayerController owner, int ind) : base(d, owner, ind) { }

    private void Fire()
    {
        // Players typed OtherPlayer never send a shot from here.
        if (owner.GetPlayerType() == PlayerType.OtherPlayer)
            return;

        Camera cam = Camera.main;
        if (!cam) return;

        // The fire point is read from the ability manager on every shot, overwriting the
        // serialized field.
        firePoint = owner.GetAbilityManager().FirePoint;
        Vector3 target;
        Ray camRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        // Casts a ray through the viewport centre, up to 2000 units, against all layers and
        // ignoring triggers; on a miss the aim point is 2000 units along the ray, so a direction
        // always exists.
        if (Physics.Raycast(camRay, out RaycastHit hit, 2000f, ~0, QueryTriggerInteraction.Ignore))
            target = hit.point;
        else
            target = camRay.origin + camRay.direction * 2000f;

        // The direction starts at the fire point rather than the camera, so the shot heads toward
        // the point under the crosshair.
        Vector3 fireDir = (target - firePoint.position).normalized;
        GameManager.Instance.ArrowRainAbilitySent(new RpcActionArrowRainAbility()
        {
            clientId = (byte)owner.GetPlayerInfo().clientId,
            ability = (byte)ind,
            position = new SerializableVector3(firePoint.position),
            direction = new SerializableVector3(fireDir),
        });
    }

    public void Fire(RpcActionArrowRainAbility rpcAction)
    {
        GameObject go = GameObject.Instantiate(data.prefab, rpcAction.position.ToVector3(), Quaternion.LookRotation(rpcAction.direction.ToVector3()));
        ArrowRainProjectile chain = go.GetComponent<ArrowRainProjectile>();
        if (chain != null)
        {
            chain.Initialize(owner, rpcAction.direction.ToVector3());
        }
    }

    public override void PrimaryAbilityDown() { }

    public override void PrimaryAbilityHold() { }

    public override void PrimaryAbilityUp()
    {
    }

    public override void SecondryAbilityDown()
    {
        if (owner && owner.GetMovementController())
            owner.GetMovementController().SetAiming(true);

        owner.GetAbilityManager().Bow.SetActive(true);
        owner.GetAbilityManager().Arrow.SetActive(true);
    }

    public override void SecondryAbilityHold()
    {
        // Hold repeats the Down setup only where that state is missing, so it still works if Down
        // was not seen.
        if (owner && owner.GetMovementController() && !owner.GetMovementController().IsAiming)
            owner.GetMovementController().SetAiming(true);

        if (!owner.GetAbilityManager().Bow.activeSelf)
            owner.GetAbilityManager().Bow.SetActive(true);
        if (!owner.GetAbilityManager().Arrow.activeSelf)
            owner.GetAbilityManager().Arrow.SetActive(true);
    }

    public override void SecondryAbilityUp()
    {
        if (owner && owner.GetMovementController())
            owner.GetMovementController().SetAiming(false);

        // Fire runs after aiming is cleared but before the bow and arrow are hidden.
        Fire();

        owner.GetAbilityManager().Bow.SetActive(false);
        owner.GetAbilityManager().Arrow.SetActive(false);
    }
}
