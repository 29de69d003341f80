/*
 * Shortcut that looks up a player controller by client id through the GameManager instance.
 */
using UnityEngine;

public static class AllPlayers
{
    public static PlayerController GetPlayer(int clientId) => GameManager.Instance.GetPlayer(clientId);
}
