/*
 * Spawns a chakram projectile aimed along the camera's centre line and can move the owner to a
 * point. Execute picks the spawn point from a child named FirePoint or a fixed offset, makes the
 * projectile ignore the owner's colliders, and only logs whether the prefab carries
 * AbilityChakramProjectile. TeleportOwnerTo snaps a position onto the ground below it before
 * moving the owner. All input handlers are empty, so both methods run only when called directly.
 */
using JetBrains.Annotations;
using UnityEngine;
using Utilities;


public class ChakramTeleportAbility : Ability
{
    public ChakramTeleportAbility(AbilityData d, PlayerController owner, int ind) : base(d, owner, ind) { }

    public void Execute()
    {
        if (data.prefab == null)
        {
            Debug.LogWarning("ChakramTeleportAbility: prefab missing on " + data.name);
            return;
        }

        Debug.Log("ChakramTeleportAbility");

        // --- where to spawn & where to aim ---
        Transform fp = owner.transform.Find("FirePoint");
        // transform.Find searches only direct children by name; without such a child the spawn
        // point is 1 unit forward and 1.2 up from the owner.
        Vector3 spawnPos = fp != null
            ? fp.position
            : owner.transform.position + owner.transform.forward * 1.0f + Vector3.up * 1.2f;

        Camera cam = Camera.main;
        Vector3 shootDir = owner.transform.forward;
        if (cam != null)
        {
            Ray r = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            // Aims at a point 1000 units along the centre ray without a raycast; with no camera
            // the direction stays the owner's forward.
            shootDir = ((r.origin + r.direction * 1000f) - spawnPos).normalized;
        }
        // ------------------------------------

        // Instantiate the prefab (must have AbilityChakramProjectile)
        GameObject inst = GameObject.Instantiate(data.prefab, spawnPos, Quaternion.LookRotation(shootDir));
        Debug.Log($"[CT] Instantiated prefab => name:{inst.name} active:{inst.activeSelf} pos:{inst.transform.position} scale:{inst.transform.lossyScale}");

        var tele = inst.GetComponent<AbilityChakramProjectile>();
        Collider col = inst.GetComponent<Collider>();

        // Ignore collisions with owner colliders (to avoid instant return/omission)
        if (col != null)
        {
            // Passing true includes inactive children, so colliders that are switched on later are
            // covered too.
            Collider[] ownerCols = owner.GetComponentsInChildren<Collider>(true);
            foreach (var oc in ownerCols) Physics.IgnoreCollision(col, oc, true);
            Debug.Log($"[CT] Ignored collisions with {ownerCols.Length} owner colliders");
        }

        // The component is only checked for; nothing here initializes it.
        if (tele != null)
        {
            Debug.Log("[CT] Using AbilityChakramProjectile branch");
            return;
        }

        Debug.LogWarning("[CT] prefab missing both projectile scripts");
    }

    public void TeleportOwnerTo(Vector3 pos)
    {
        if (owner == null) return;
        // raycast down to avoid clipping into geometry
        Vector3 rayStart = pos + Vector3.up * 2f;
        Vector3 dest = pos + Vector3.up * 0.5f;
        // Example: pos (0,0,0) starts the ray at y 2 and searches 5 units down to y -3; a floor
        // hit at y 0 gives dest y 0.5, and a miss keeps pos plus 0.5 up.
        if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, 5f))
        {
            dest = hit.point + Vector3.up * 0.5f;
        }

        CharacterController cc = owner.GetComponent<CharacterController>();
        if (cc != null)
        {
            // The CharacterController is disabled first, since while enabled it can override a
            // direct transform write.
            cc.enabled = false;
            owner.transform.position = dest;
            cc.enabled = true;
        }
        else
        {
            owner.transform.position = dest;
        }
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
    }
}
