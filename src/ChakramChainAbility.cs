/*
 * Throws a chakram that is built from a network message. Releasing the Secondry input aims from a
 * point in front of and above the owner toward the screen-centre hit and sends a message to
 * GameManager. Execute(rpcAction) instantiates the prefab at the message's position and direction,
 * initializes its AbilityChakramProjectile and stores it. The release handler sends nothing while
 * that stored reference is non-null; Unity's overloaded null check makes a destroyed projectile
 * count as null.
 */
using Assets.Scripts.ClientNetcode;
using UnityEngine;
using Utilities;

public class ChakramChainAbility : Ability
{
    [SerializeField]
    private AbilityChakramProjectile chakramProjectile;

    public ChakramChainAbility(AbilityData d, PlayerController owner, int ind) : base(d, owner, ind) { }

    public void Execute(RpcActionChainChakramAbility rpcAction)
    {
        if (data.prefab == null)
        {
            Debug.LogWarning("ChakramChainAbility: prefab missing on " + data.name);
            return;
        }

        GameObject inst = GameObject.Instantiate(
            data.prefab,
            rpcAction.position.ToVector3(),
            Quaternion.LookRotation(rpcAction.direction.ToVector3())
        );

        AbilityChakramProjectile chakSplit = inst.GetComponent<AbilityChakramProjectile>();

        if (chakSplit != null)
        {
            chakSplit.Initialize(owner, rpcAction.direction.ToVector3());
            // Stored so the release handler and GetChakramProjectile can see the current
            // projectile.
            chakramProjectile = chakSplit;
        }
        else
        {
            Debug.LogError("Prefab missing AbilityChakramProjectile");
        }
    }

    public AbilityChakramProjectile GetChakramProjectile()
    {
        return chakramProjectile;
    }

    public override void PrimaryAbilityDown()
    {
    }

    public override void PrimaryAbilityHold()
    {
    }

    public override void PrimaryAbilityUp()
    {
    }

    public override void SecondryAbilityDown()
    {
    }

    public override void SecondryAbilityHold()
    {
    }

    public override void SecondryAbilityUp()
    {
        if (owner.GetPlayerType() == PlayerType.OtherPlayer)
            return;
        // Blocks a new throw until the stored projectile is gone.
        if (chakramProjectile != null)
            return;

        Camera cam = Camera.main;
        if (!cam) return;

        Vector3 target;
        Ray camRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        // Same centre-screen ray as the bow: 2000 units, all layers, triggers ignored, with a
        // point 2000 units along the ray on a miss.
        if (Physics.Raycast(camRay, out RaycastHit hit, 2000f, ~0, QueryTriggerInteraction.Ignore))
            target = hit.point;
        else
            target = camRay.origin + camRay.direction * 2000f;

        // Example: an owner at the origin facing +Z gives a spawn point of (0, 1.2, 1).
        Vector3 spawnPos = owner.transform.position + owner.transform.forward * 1.0f + Vector3.up * 1.2f;
        Vector3 dir = (target - spawnPos).normalized;
        GameManager.Instance.ChainChakramAbilitySent(new RpcActionChainChakramAbility()
        {
            clientId = (byte)owner.GetPlayerInfo().clientId,
            ability = (byte)ind,
            position = new SerializableVector3(spawnPos),
            direction = new SerializableVector3(dir),
        });
    }
}
