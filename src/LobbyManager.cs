/*
 * Handles the lobby entry screen, where a player either creates a lobby by name or joins one by
 * numeric id. Both paths post to the server with the access token. On a 200 status they copy the
 * lobby id, name and leader flag into WholeGameServerData.Lobby, persist it with
 * LobbyInformation.Save and load the lobby members scene. Lobby creation is gated by a circuit
 * breaker that is told about each failure and success. A player without a chosen character is sent
 * to the character scene instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine.SceneManagement;

public class LobbyManager : MonoBehaviour
{
    [SerializeField] private TMP_InputField lobbyNameInput;
    [SerializeField] private TMP_InputField lobbyIdInput;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Button createButton;
    [SerializeField] private Button joinButton;
    [SerializeField] private Button backButton;

    [SerializeField]
    private float retryTimeout = 5f;  // total time to keep attempting (some seconds)

    [SerializeField]
    private float retryDelay = 0.7f;  // delay between retries (0.3–0.8s)
    private Coroutine createLobbyRoutine;
    private CircuitBreaker lobbyCreateBreaker;

    void Start()
    {
        // The breaker gets a threshold of three failures and a five-second cooldown. OnCreateLobby
        // asks CanExecute before every create request, and when it refuses, shows a busy message
        // instead of sending.
        lobbyCreateBreaker = new CircuitBreaker(
            failureThreshold: 3,
            openCooldown: 5f
        );
        createButton.onClick.AddListener(OnCreateLobby);
        joinButton.onClick.AddListener(OnJoinLobby);
        backButton.onClick.AddListener(OnBackButtonClicked);
    }

    void OnCreateLobby()
    {

        // Checked first, so a player without a character is redirected even when the breaker
        // refuses or the name is empty.
        if (Player.Data.CharacterDetail == null)
        {
            StartCoroutine(SceneLoad(SceneList.CharacterScene));
            return;
        }
        if (!lobbyCreateBreaker.CanExecute())
        {
            ShowMessage("Server busy. Reconnecting...", Color.white);
            return;
        }

        // Trimming means a name made only of spaces counts as empty and is rejected.
        string lobbyName = lobbyNameInput.text.Trim();
        if (string.IsNullOrEmpty(lobbyName))
        {
            ShowMessage("Please enter lobby name.", Color.red);
            return;
        }

        ShowMessage("Creating lobby...", Color.white);

        StartCoroutine(CreateLobbyRequest(lobbyName));
    }

    IEnumerator CreateLobbyRequest(string lobbyName)
    {
        
        string json = APIs.CreateJson("lobbyName", lobbyName);

        yield return StartCoroutine(APIs.PostAPI(APIs.Create_Lobby,
        (success, response) =>
        {
            if (!success)
            {
                // Transport failures and non-200 statuses are both reported to the breaker, while
                // only a 200 reports success, so the breaker counts whole create attempts.
                lobbyCreateBreaker.OnFailure();
                return;
            }

            APIResponses.CreateLobbyResponse apiResponse = JsonUtility.FromJson<APIResponses.CreateLobbyResponse>(response);

            if (apiResponse.status == 200)
            {
                // Store lobby data
                lobbyCreateBreaker.OnSuccess();
                // Saved before the scene change so the members screen can read which lobby it
                // should show.
                WholeGameServerData.Lobby.LobbyId = apiResponse.data.lobbyId;
                WholeGameServerData.Lobby.LobbyName = apiResponse.data.lobbyName;
                WholeGameServerData.Lobby.IsLeader = apiResponse.data.isLeader;
                LobbyInformation.Save();

                // Navigate to lobby members screen
                StartCoroutine(SceneLoad(SceneList.LobbyManagers));
            }
            else
            {
                lobbyCreateBreaker.OnFailure();
                ShowMessage($"{apiResponse.message}", Color.red);
            }
        }, Player.Data.AccessToken, json));
    }

    void OnJoinLobby()
    {
        try
        {
            string lobbyId = lobbyIdInput.text.Trim();

            if (string.IsNullOrEmpty(lobbyId))
            {
                ShowMessage("Please enter a lobby ID!", Color.red);
                return;
            }
            

            // The text must parse as an int, so "42" passes and "4a" fails. The trimmed string,
            // not the parsed number, is what gets sent.
            if (!int.TryParse(lobbyId, out int lobbyIdInt))
            {
                ShowMessage("Lobby ID must be a number!", Color.red);
                return;
            }

            ShowMessage($"Joining lobby ID: {lobbyId}", Color.black);

            string json = APIs.CreateJson("lobbyId", lobbyId);
            StartCoroutine(APIs.PostAPI(APIs.Join_Lobby, (success, response) =>
            {
                // This try covers the callback, which runs later inside the request coroutine. The
                // outer try only covers the synchronous setup before that coroutine starts.
                try
                {
                    if (success)
                    {
                        APIResponses.JoinLobbyResponse apiResponse = JsonUtility.FromJson<APIResponses.JoinLobbyResponse>(response);

                        if (apiResponse.status == 200)
                        {
                            // Store lobby data
                            WholeGameServerData.Lobby.LobbyId = apiResponse.data.lobbyId;
                            WholeGameServerData.Lobby.LobbyName = apiResponse.data.lobbyName;
                            // Leadership is decided locally by comparing the returned leaderId
                            // with the user id. When no user id is stored, the comparison uses
                            // "unknown".
                            WholeGameServerData.Lobby.IsLeader = apiResponse.data.leaderId == GetCurrentUserId();

                            ShowMessage($"{apiResponse.data.message}", Color.white);
                            Debug.Log($"Joined lobby: ID={apiResponse.data.lobbyId}, Name={apiResponse.data.lobbyName}, Members={apiResponse.data.members.Length}");
                            LobbyInformation.Save();
                            // Load the members screen
                            StartCoroutine(SceneLoad(SceneList.LobbyManagers));
                        }
                        else
                        {
                            ShowMessage($"{apiResponse.message}", Color.red);
                        }
                    }
                    else
                    {
                        ShowMessage($"Connection error: {response}", Color.red);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError($"Error processing join lobby response: {e}");
                    ShowMessage("Error processing server response", Color.red);
                }
            }, Player.Data.AccessToken, json));
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error in OnJoinLobby: {e}");
            ShowMessage("Unexpected error occurred", Color.red);
        }
    }
    string GetCurrentUserId()
    {
        return Player.Data.UserId ?? "unknown";
    }
    void ShowMessage(string message, Color color)
    {
        messageText.text = message;
        messageText.color = color;
    }

    private void OnBackButtonClicked()
    {
        StartCoroutine(SceneLoad(SceneList.Home));
    }

    IEnumerator SceneLoad(string sceneName)
    {
        yield return null;
        SceneManager.LoadScene(sceneName);
    }
}
