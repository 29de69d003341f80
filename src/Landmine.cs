/*
 * Placed mine that only records the player who owns it and the byte id used to find and remove it
 * later.
 */
using UnityEngine;

public class Landmine : MonoBehaviour
{
    [SerializeField] byte landMineClientId;
    [SerializeField] PlayerController owner;

    public void Initialize(PlayerController player, byte clientId)
    {
        owner = player;
        landMineClientId = clientId;
    }

    public byte GetClientId()
    {
        return landMineClientId;
    }

    public PlayerController GetOwner()
    {
        return owner;
    }
}
