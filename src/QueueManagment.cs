/*
 * Polls matchmaking status once a second while the queue screen is open and shows the result in
 * statusText. When a response carries match details, the game, player, salt, client, server and
 * secret values are copied into Player.Data, the whole response is kept in WholeGameServerData,
 * polling stops and the gameplay scene loads. OnCancelMatch asks the backend to drop the player
 * from the queue and goes back to Home on success.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Net.WebSockets;
using System;
using System.Collections.Generic;
using MessagePack;
using APIResponses;

public class QueueManagment : MonoBehaviour
{

    [SerializeField] public TextMeshProUGUI statusText;
    [SerializeField] private TMP_InputField userIdField;
    private bool isPolling = true;

    void Awake()
    {

    }

    public void Start()
    {

        userIdField.text = "User 1: " + Player.Data.UserId;
        // Start polling for match status
        StartCoroutine(PollQueueStatus());
    }

    System.Collections.IEnumerator PollQueueStatus()
    {
        // The loop ends only once a match is formed and isPolling becomes false. Until then it
        // keeps polling for as long as this object exists.
        while (isPolling)
        {
            // Wait 1 second between polls
            yield return new WaitForSeconds(1f);
            bool apiDone = false;
            // Yielding on the nested coroutine and then on apiDone keeps one request in flight at
            // a time, so each poll starts at least a second after the previous reply.
            yield return StartCoroutine(
                APIs.PostAPI("game/matchmaking/getStatus", (success, response) =>
                {
                    if (success)
                    {
                        MatchStatusResponse status = JsonUtility.FromJson<MatchStatusResponse>(response);
                        // Check for match formation and game start
                        if (response.Contains("gameId") && response.Contains("saltKey"))
                        {
                            statusText.color = Color.black;
                            statusText.text = "Match formed! Starting game...";
                            Debug.Log("Match formed! Starting game...");

                            Player.Data.GameId = status.gameId;
                            Player.Data.PlayerId = status.playerId;
                            Player.Data.SaltKey = status.saltKey;
                            // The client id arrives as text. It is parsed to an int and then
                            // narrowed to a byte for Player.Data.Client.
                            Player.Data.Client = (byte)int.Parse(status.clientId);
                            Player.Data.ServerIP = status.serverIP;
                            Player.Data.SecretKey = status.secretKey;
                            // The same response text is parsed a second time as a
                            // MatchStartResponse and kept in WholeGameServerData.
                            WholeGameServerData.GameServerData = JsonUtility.FromJson<MatchStartResponse>(response);

                            // Stop polling and start game
                            isPolling = false;
                            SceneManager.LoadScene(SceneList.PlayerMovement);
                        }
                        else if (status.inGame)
                        {
                            statusText.color = Color.black;
                            statusText.text = "Match found! Starting game...";
                        }
                        else if (status.inQueue)
                        {
                            statusText.color = Color.black;
                            statusText.text = "In queue... Searching for match";
                        }
                        else
                        {
                            statusText.color = Color.red;
                            statusText.text = "Not in queue";
                        }
                    }
                    else
                    {
                        statusText.color = Color.red;
                        statusText.text = "Error checking queue status";
                    }

                    // Set on every branch, so the WaitUntil below always releases.
                    apiDone = true;
                }, Player.Data.AccessToken, "{}"));
            yield return new WaitUntil(() => apiDone);
        }
    }


    public void OnCancelMatch()
    {
        // The status color stays as it was, and the scene changes to Home only after the backend
        // confirms.
        statusText.text = "Removing from queue...";
        StartCoroutine(
                APIs.PostAPI("game/matchmaking/cancelSearch", (success, response) =>
                {
                    if (success)
                    {
                        statusText.color = Color.black;
                        statusText.text = "Successfully Removed from match";
                        SceneManager.LoadScene(SceneList.Home);
                    }
                    else
                    {
                        statusText.text = "Failed to remove from match";
                        Debug.Log("here is the response from cancel request: " + response);
                    }
                }, Player.Data.AccessToken, "{}")
            );
    }


}
