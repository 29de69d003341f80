/*
 * Startup router for the scene. It forces the production API flag, then loads saved player data
 * unless isLocalTest is set. With no saved data it loads the Login scene. Otherwise it stores the
 * data in Player.Data and loads the character scene. Each scene load waits one frame inside a
 * coroutine.
 */
using MessagePack;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class LoadTestInitializer : MonoBehaviour
{
    [SerializeField] private int clientIndex = 1;
    [SerializeField] string serverIP;
    [SerializeField] bool isLocalTest;
    [SerializeField] bool isProduction;

    private void Start()
    {
        // Force production API for all builds of DevLobby
        APIs.IsProduction = true;
        Debug.Log("[DevLobby] PRODUCTION build - forcing IsProduction = true");

        PlayerData load = null;
        // With isLocalTest on, load stays null, so the flow always goes to Login.
        if (!isLocalTest)
        {
            load = PlayerInformation.Load();
        }

        if (load == null)
        {
            StartCoroutine(SceneLoad(SceneList.Login));
            return;
        }

        Player.Data = load;

        if (load != null)
        {
            StartCoroutine(SceneLoad(SceneList.CharacterScene));
            return;
        }

        string json = APIs.CreateJson("accessToken", Player.Data.AccessToken, "refreshToken", Player.Data.RefreshToken);
        StartCoroutine(APIs.PostAPI("auth/refresh/newToken",
        (success, response) =>
        {
            Debug.Log("Response received. Success: " + success);
            if (success)
            {
                RefreshResponse res = JsonUtility.FromJson<RefreshResponse>(response);
                Player.Data.AccessToken = res.accessToken;
                Player.Data.RefreshToken = res.refreshToken;
                StartCoroutine(SceneLoad(SceneList.Home));

            }
        }, Player.Data.RefreshToken, json));
    }

    IEnumerator SceneLoad(string sceneName)
    {
        // Waits one frame so the scene loads on the next frame rather than inside Start.
        yield return null;

        SceneManager.LoadScene(sceneName);
    }
}

/// <summary>
/// Token refresh reply read with JsonUtility, so the field names must match the JSON keys exactly.
/// </summary>
[System.Serializable]
public class RefreshResponse
{
    public string accessToken;
    public string refreshToken;
    public long expiresAt;
}
