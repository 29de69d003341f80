/*
 * Pickup in the world. SetData sets its id and value and shows the uncollected visual. Trigger
 * enter and exit track the players of a type other than OtherPlayer inside its volume, and move or
 * hide the interact indicator. Each frame, an F press or a press on the indicator sends
 * RpcActionLootCollect, but only if GameManager's current player is inside. The pickup becomes
 * collected only when LootCollected runs, which swaps the visuals and sets the flag.
 */
using Assets.Scripts.ClientNetcode;
using System.Collections.Generic;
using UnityEngine;

public class Loot : MonoBehaviour
{
    [SerializeField] int clientId;
    [SerializeField] string lootName;
    [SerializeField] Transform indicatorLocation;
    [SerializeField] int value;
    [SerializeField] GameObject initialSpirit;
    [SerializeField] GameObject collectedSpirit;
    [SerializeField] List<PlayerController> playerController = new List<PlayerController>();
    [SerializeField] bool isCollected;

    public void SetData(string name, int clientId, int value)
    {
        this.value = value;
        this.lootName = name;
        this.clientId = clientId;

        // Resets the visuals only; isCollected keeps whatever value it had.
        this.initialSpirit.SetActive(true);
        this.collectedSpirit.SetActive(false);
    }

    public int GetClientID()
    {
        return this.clientId;
    }

    public int GetValue()
    {
        return value;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Once collected, new entries no longer track players or bring back the indicator.
        if (isCollected)
        {
            return;
        }  

        PlayerController player = other?.GetComponent<PlayerController>();

        if (player != null)
        {
            // Players of type OtherPlayer are never tracked, so they never move the indicator.
            if (player.GetPlayerType() == PlayerType.OtherPlayer)
                return;

            // A repeat enter from the same player adds no duplicate and does not move the
            // indicator again.
            if (!playerController.Contains(player))
            {
                playerController.Add(player);
                AndroidInputSystem.Instance.InteractKeyIndicator.SetPlaceLocation(indicatorLocation);
            }
        }   

       
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerController player = other?.GetComponent<PlayerController>();

        if (player != null)
        {
            if (player.GetPlayerType() == PlayerType.OtherPlayer)
                return;

            if (playerController.Contains(player))
            {
                playerController.Remove(player);
                AndroidInputSystem.Instance.InteractKeyIndicator.Deactivate();
            }
        } 
        
    }

    private void Update()
    {
        // Every Loot polls input each frame, so one press is handled by each pickup the current
        // player is inside.
        if (Input.GetKeyDown(KeyCode.F) || AndroidInputSystem.Instance.InteractKeyIndicator.IsDown)
        {
            if (playerController.Count > 0 && playerController.Contains(GameManager.Instance.GetCurrentPlayer()))
            {
                CollectLoot();
            }
        }
    }

    void CollectLoot()
    {
        // Only LootCollected sets this flag, so until the server confirms, each press sends
        // another request.
        if (isCollected)
        {
            return;
        }

        if (playerController != null)
        {
            // RPC for Interect on the server

            ClientBehaviour.Instance.Rpc(new RpcActionLootCollect()
            {
                lootClientId = this.clientId,
                clientId = Player.Data.Client

            }, true);
        }
    }

    public void LootCollected() // must called by rpc action in clientbehaviour
    {
        // A second call changes nothing.
        if (!isCollected)
        {
            this.initialSpirit.SetActive(false);
            this.collectedSpirit.SetActive(true);
            AndroidInputSystem.Instance.InteractKeyIndicator.Deactivate();

            isCollected = true;
        }
    }
}
