/*
 * Keeps the lobby members screen in step with the server by polling the lobby status endpoint: one
 * request at start, then one every pollingInterval seconds. Each reply either redraws the lobby
 * name, id, leader-only controls and member buttons, or, once the server reports the lobby in a
 * game, copies connection details into Player.Data, stops polling and loads the player scene. The
 * leader can ask the server to start the match, which stores game data and keys but leaves the
 * scene change to a later poll that sees inGame. Leaving posts to the server and returns home on
 * success.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class LobbyMembers : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private TMP_Text lobbyNameText;
    [SerializeField] private TMP_Text lobbyIdText;
    [SerializeField] private Transform membersContainer;
    [SerializeField] private GameObject memberButtonPrefab;
    [SerializeField] private TMP_InputField searchInputField;
    [SerializeField] private Button searchButton;
    [SerializeField] private Button refreshButton;
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private Button startMatchButton;
    [SerializeField] private Button leaveLobbyButton;

    [Header("Polling Settings")]
    [SerializeField] private float pollingInterval = 3f; // Poll every 3 seconds

    private Coroutine pollingCoroutine;

    void Start()
    {
        
        InitializeUI();
        SetupButtonListeners();
        // The loop waits before its first request, so the direct GetLobbyStatus call below fills
        // the screen immediately instead of after one interval.
        pollingCoroutine = StartCoroutine(PollLobbyStatus());
        GetLobbyStatus();

    }

    void InitializeUI()
    {
        // This replaces the IsLeader value set by the lobby entry screen with a comparison against
        // the stored LeaderId, which UpdateLobbyUI refreshes from each status reply.
        WholeGameServerData.Lobby.IsLeader = Player.Data.UserId == WholeGameServerData.Lobby.LeaderId;


        lobbyNameText.text = $"Lobby: {WholeGameServerData.Lobby.LobbyName}";
        lobbyIdText.text = $"ID: {WholeGameServerData.Lobby.LobbyId}";
        
        // Search and start-match controls are shown only to the leader. Calling this method again
        // after a leadership change flips them.
        searchInputField.gameObject.SetActive(WholeGameServerData.Lobby.IsLeader);
        searchButton.gameObject.SetActive(WholeGameServerData.Lobby.IsLeader);
        startMatchButton.gameObject.SetActive(WholeGameServerData.Lobby.IsLeader);
        leaveLobbyButton.gameObject.SetActive(true); // Everyone can leave

        // When UpdateLobbyUI re-runs this method, this text is overwritten in the same call by
        // either the member count or the loading message.
        statusText.text = "Loading lobby...";
        statusText.color = Color.blue;
    }

    void SetupButtonListeners()
    {
        searchButton.onClick.AddListener(OnSearchPlayer);
        refreshButton.onClick.AddListener(OnRefresh);
        startMatchButton.onClick.AddListener(OnStartMatch);
        leaveLobbyButton.onClick.AddListener(OnLeaveLobby);
    }

    void OnDestroy()
    {
        // HandleGameTransition stops and clears this field itself, so after a game start this
        // check is skipped.
        if (pollingCoroutine != null)
        {
            StopCoroutine(pollingCoroutine);
        }
    }

    IEnumerator PollLobbyStatus()
    {
        while (true)
        {
            yield return new WaitForSeconds(pollingInterval);
            GetLobbyStatus();
        }
    }

    void GetLobbyStatus()
    {
        
        // Each call starts its own request coroutine. The poll loop, Start and the refresh button
        // can therefore have several requests in flight, and replies apply in arrival order.
        string json = APIs.CreateJson("lobbyId", WholeGameServerData.Lobby.LobbyId);
        StartCoroutine(APIs.PostAPI(APIs.Lobby_Status, (success, response) =>
        {
            try
            {
                if (success)
                {
                    Debug.Log("GetLobbyStatus:\n" + response);
                    APIResponses.LobbyStatusResponse statusResponse =
                        JsonUtility.FromJson<APIResponses.LobbyStatusResponse>(response);

                    if (statusResponse.status == 200)
                    {
                        // The same reply is parsed a second time as MatchStartResponse, but only
                        // while no game data is stored. This way a player who arrives after the
                        // match began still gets GameServerData, and later replies leave it
                        // unchanged.
                        if(statusResponse.message == "Game already started" && WholeGameServerData.GameServerData == null)
                        {
                            WholeGameServerData.GameServerData = JsonUtility.FromJson<MatchStartResponse>(response);
                            Debug.Log("Got : Game already started");
                        }
                        // This also runs for the already-started case, so the inGame flag in data
                        // decides whether the scene changes.
                        UpdateLobbyUI(statusResponse.data);
                    }
                    else
                    {
                        statusText.text = $"Error: {statusResponse.message}";
                        statusText.color = Color.red;
                    }
                }
                else
                {
                    statusText.text = $"Connection error: {response}";
                    statusText.color = Color.red;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error processing lobby status: {e}");
                statusText.text = "Error processing server response";
                statusText.color = Color.red;
            }
        }, Player.Data.AccessToken, json)); 
    }

    void UpdateLobbyUI(APIResponses.LobbyStatusData data)
    {
        // A lobby that is in a game skips every redraw and goes straight to the transition.
        if(data.inGame == true)
        {
            HandleGameTransition(data);
            return;
        }
        lobbyNameText.text = $"Lobby: {data.lobbyName}";
        lobbyIdText.text = $"ID: {data.lobbyId}";
        WholeGameServerData.Lobby.LeaderId = data.leaderId;
        // Update leader status
        bool wasLeader = WholeGameServerData.Lobby.IsLeader;
        // Example: if LeaderId was another user and now equals this player's UserId, wasLeader is
        // false and IsLeader is true, so InitializeUI reveals the leader controls.
        WholeGameServerData.Lobby.IsLeader = (Player.Data.UserId == WholeGameServerData.Lobby.LeaderId);

        // Update UI if leader status changed
        if (wasLeader != WholeGameServerData.Lobby.IsLeader)
        {
            InitializeUI();
        }

        // Members are rebuilt only when the reply carries an array. When the array is missing, the
        // previous buttons stay and a loading message is shown.
        if (data.members != null)
        {
            statusText.text = $"{data.members.Length} players in lobby";
            statusText.color = Color.white;
            PopulateMembers(new List<APIResponses.Member>(data.members));
           

        }
        else
        {
            statusText.text = "Loading members...";
            statusText.color = Color.yellow;
        }
    }

    void HandleGameTransition(APIResponses.LobbyStatusData data)
    {
        // Update game server data with the proper fields
        Player.Data.GameId = data.gameId;
        Player.Data.SaltKey = data.saltKey;
        Player.Data.ServerIP = data.serverIP;
        // These four values are copied before the player lookup, so they remain set even if the
        // lookup fails and the method returns early.
        Player.Data.SecretKey = data.secretKey;

        // Find current player in the players array to get clientId
        bool foundPlayer = false;
        if (data.players != null)
        {
            foreach (var player in data.players)
            {
                if (player.userId == Player.Data.UserId)
                {
                    // clientId is narrowed to a byte, so it must lie in 0–255. For example, 256
                    // would become 0 in an unchecked context.
                    Player.Data.Client = (byte)player.clientId;
                    foundPlayer = true;
                    break;
                }
            }
        }

        // Without a matching player the scene stays and polling continues, so the next status
        // reply attempts the transition again.
        if (!foundPlayer)
        {
            Debug.LogError($"Could not find player data for user: {Player.Data.UserId}");
            statusText.text = "Error: Player data not found";
            statusText.color = Color.red;
            return;
        }

        statusText.text = "Game starting...";
        statusText.color = Color.green;

        Debug.Log($"Game transition - GameID: {data.gameId}, ServerIP: {data.serverIP}, " +
                 $"ClientID: {Player.Data.Client}");

        // Stop polling since we're transitioning to game
        if (pollingCoroutine != null)
        {
            StopCoroutine(pollingCoroutine);
            // Clearing the field makes OnDestroy skip stopping the coroutine again when the scene
            // unloads.
            pollingCoroutine = null;
        }

        // Scene to Player Scene
        SceneManager.LoadScene(SceneList.PlayerMovement);

    }

    void PopulateMembers(List<APIResponses.Member> members)
    {
        // Destroy takes effect at the end of the frame, but every old child is marked before new
        // buttons are added. Each reply therefore replaces the list rather than appending to it.
        foreach (Transform child in membersContainer)
            Destroy(child.gameObject);

        foreach (var member in members)
        {
            var btnObj = Instantiate(memberButtonPrefab, membersContainer);
            // The prefab must carry a MemberButton component, and Init receives one server member
            // entry.
            var member_btn = btnObj.GetComponent<MemberButton>();
            member_btn.Init(member);
        }
    }

    private void OnSearchPlayer()
    {
        // Non-leaders are turned away here even if the hidden button is somehow triggered.
        if (!WholeGameServerData.Lobby.IsLeader)
            return;

        string searchId = searchInputField.text.Trim();
        if (string.IsNullOrEmpty(searchId))
        {
            statusText.text = "Please enter a player ID to search";
            statusText.color = Color.yellow;
            return;
        }

        statusText.text = $"Searching for player: {searchId}";
        statusText.color = Color.white;

        Debug.Log($"Leader searching for player: {searchId}");
    }

    private void OnRefresh()
    {
        statusText.text = "Refreshing lobby...";
        statusText.color = Color.blue;
        GetLobbyStatus(); // Force immediate refresh
    }

    private void OnStartMatch()
    {
        statusText.text = "Starting match...";
        statusText.color = Color.white;

        // The button is enabled again when the start fails, so the leader can retry.
        startMatchButton.interactable = false; // Disable button during process

        // Create JSON for the start match request
        string json = APIs.CreateJson("lobbyId", WholeGameServerData.Lobby.LobbyId);

        StartCoroutine(APIs.PostAPI(APIs.Start_Match, (success, response) =>
        {
            try
            {
                if (success)
                {
                    WholeGameServerData.GameServerData = JsonUtility.FromJson<MatchStartResponse>(response);
                    if (WholeGameServerData.GameServerData.status == 200)
                    {
                        statusText.text = "Match started! Waiting for server...";
                        statusText.color = Color.white;
                    Debug.Log(JsonUtility.ToJson(WholeGameServerData.GameServerData.data, true));
                      Debug.Log($"GameId: {WholeGameServerData.GameServerData.data.gameId}, ServerIP: {WholeGameServerData.GameServerData.data.createdServerResponse.ipAddress}");
        Debug.Log("startMatch:\n" + response);
                        // The game id and salt key are set here, but the scene does not change.
                        // The transition happens when a later poll reports inGame.
                        Player.Data.GameId = WholeGameServerData.GameServerData.data.gameId;
                        Player.Data.SaltKey = WholeGameServerData.GameServerData.data.saltKey;

                        // The player is matched by userId. If no entry matches, the secret and
                        // client id are left untouched here, and HandleGameTransition sets both
                        // later from the status reply.
                        var player = WholeGameServerData.GameServerData.data.players.Find(x => x.userId.Equals(Player.Data.UserId));
                        if (player != null)
                        {
                            Debug.Log($"Client Id : {Player.Data.UserId} : {player.clientId}");
                            Player.Data.SecretKey = player.secret;
                            Player.Data.Client = (byte)player.clientId;
                        }

                        
                    }
                    else
                    {
                        statusText.text = $"Failed to start match: {WholeGameServerData.GameServerData.data.message}";
                        statusText.color = Color.red;
                        startMatchButton.interactable = true;
                    }
                }
                else
                {
                    statusText.text = $"Connection error: {response}";
                    statusText.color = Color.red;
                    startMatchButton.interactable = true;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error processing start match response: {e}");
                statusText.text = "Error starting match";
                statusText.color = Color.red;
                startMatchButton.interactable = true;
            }
        }, Player.Data.AccessToken, json));
    }

    private void OnLeaveLobby()
    {
        statusText.text = "Leaving lobby...";
        statusText.color = Color.yellow;

        string json = APIs.CreateJson("lobbyId", WholeGameServerData.Lobby.LobbyId);

        StartCoroutine(APIs.PostAPI(APIs.Leave_Lobby, (success, response) =>
        {
            try
            {
                if (success)
                {
                    APIResponses.LeaveLobbyResponse leaveResponse =
                        JsonUtility.FromJson<APIResponses.LeaveLobbyResponse>(response);

                    // There are three outcomes. A 200 leaves and loads Home; a non-200 carrying a
                    // gameId means the player is in a running game; any other status shows the
                    // server's message.
                    if (leaveResponse.status == 200)
                    {
                        statusText.text = leaveResponse.message;
                        statusText.color = Color.white;

                        // Loading Home destroys this component, whose OnDestroy stops the polling
                        // loop.
                        SceneManager.LoadScene(SceneList.Home);
                    }
                    else if(leaveResponse.data != null && !string.IsNullOrEmpty(leaveResponse.data.gameId))
                    {
                        // Player is in a game, cannot leave lobby
                        statusText.text = $"Cannot leave: You are in an active game (ID: {leaveResponse.data.gameId})";
                        statusText.color = Color.red;
                    }
                    else
                    {
                        statusText.text = $"Failed to leave lobby: {leaveResponse.message}";
                        statusText.color = Color.red;
                    }
                }
                else
                {
                    statusText.text = $"Connection error: {response}";
                    statusText.color = Color.red;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error processing leave lobby response: {e}");
                statusText.text = "Error leaving lobby";
                statusText.color = Color.red;
            }
        }, Player.Data.AccessToken, json));
    }

}
