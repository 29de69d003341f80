/*
 * Places and tracks landmines. Releasing the light attack sends a placement request with the
 * camera's position and forward direction through ClientBehaviour. PlaceLandMine later builds the
 * mine from a received action, using its position, rotation and mine id, and adds it to landMines.
 * RemoveLandMine and GetMinePosition use that list to find a mine by id.
 */
using System.Collections.Generic;
using Assets.Scripts.ClientNetcode;
using UnityEngine;

public class LandmineWeapon : WeaponBase
{
    [SerializeField] List<Landmine> landMines = new List<Landmine>();
    [SerializeField] Landmine landminePrefab;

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
        ClientBehaviour.Instance.Rpc(new RpcActionPlaceLandmine()
        {
            clientId = (byte)owner.GetPlayerInfo().clientId,
            weaponType = this.weaponType,
            direction = new Utilities.SerializableVector3(Camera.main.transform.forward),
            position = new Utilities.SerializableVector3(Camera.main.transform.position),
        }, false);
    }

    public override void ShieldUp()
    {
    }

    public override void ShieldDown()
    {
    }

    public void PlaceLandMine(RpcActionPlaceLandmine rpcAction)
    {
        Landmine go = Instantiate(landminePrefab, rpcAction.position.ToVector3(), rpcAction.rotation.ToQuaternion());
        go.Initialize(owner, rpcAction.landMineClientId);
        landMines.Add(go);
    }
    #region Functions
    public void RemoveLandMine(byte clientId)
    {
        // Find returns the first mine with this id; an unknown id leaves the list untouched and
        // destroys nothing.
        Landmine landMine = landMines.Find(x => x.GetClientId().Equals(clientId));
        if (landMine != null)
        {
            landMines.Remove(landMine);
            GameObject.Destroy(landMine.gameObject);
        }


    }

    public Vector3 GetMinePosition(byte mineId)
    {
        foreach(var landMine in landMines)
        {
            if(landMine.GetClientId() == mineId)
            {
                return landMine.transform.position;
            }
        }
        // With no matching mine, the weapon's own position is returned rather than an error.
        return this.transform.position;
    }
    #endregion
}
