/*
 * Wraps the game backend's HTTP calls for Unity coroutines. PostAPI and GetAPI join the selected
 * base URL with an endpoint path, send a bearer token and report through a callback that gets a
 * success flag plus either the response body or an error string. The static strings are endpoint
 * paths that callers pass in. CreateJson builds small flat request bodies, the token helpers read
 * and update Player.Data, and JwtDecoder turns a token's middle segment into a JwtPayload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using UnityEngine;
using UnityEngine.Networking;

public static class APIs
{
    /// <summary>
    /// Staging base URL, used only while IsProduction is false.
    /// </summary>
    public static string Base_Url = "https://stage.gamebackend.example/api";
    public static string Base_Url_Product = "https://gamebackend.example/api";
    public static string Mock_Api_Url = "http://localhost:5000/api/game/lobby/mockLobbyData";

    public static string Login = "auth/user/login";

    public static string Create_Lobby = "game/lobby/createLobby";
    public static string Join_Lobby = "game/lobby/joinLobby";
    public static string Leave_Lobby = "game/lobby/leaveLobby";
    public static string Lobby_Status = "game/lobby/getLobbyStatus";
    public static string Start_Match = "game/lobby/startMatch";

    public static string Verify_OTP = "auth/user/verifyOtp";

    public static string Choose_Character = "game/chooseCharacter";
    public static string Characters = "entity/character/allActive";
    public static string Buildings = "entity/building/allActive";
    public static string ServerInfo = "game/info/serverData";


    
    public static string UserProfile = "game/userProfile";

    /// <summary>
    /// Read at the start of each request, so changing it affects only requests started afterwards.
    /// </summary>
    public static bool IsProduction = true;
    
    
    /// <summary>
    /// Must be run through StartCoroutine. The callback gets (true, body text) on success and
    /// (false, "Error: " plus Unity's error) otherwise, and a non-success HTTP status counts as
    /// failure. An empty token still sends the header as "Bearer " with nothing after it.
    /// </summary>
    public static IEnumerator PostAPI(string endpoint, Action<bool, string> callback, string token = "", string jsonData = "")
    {
        var Url = IsProduction ? Base_Url_Product : Base_Url;
        using (UnityWebRequest request = new UnityWebRequest($"{Url}/{endpoint}", "POST"))
        {
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Authorization", "Bearer " + token);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                callback(true, request.downloadHandler.text);
            }
            else
            {
                callback(false, $"Error: {request.error}");
            }
        }
    }

    
    /// <summary>
    /// Same callback contract as PostAPI, but it sends no body and no Content-Type header.
    /// </summary>
    public static IEnumerator GetAPI(string endpoint, Action<bool, string> callback, string token = "")
    {
        var Url = IsProduction ? Base_Url_Product : Base_Url;

        using (UnityWebRequest request = UnityWebRequest.Get($"{Url}/{endpoint}"))
        {
            request.SetRequestHeader("Authorization", "Bearer " + token);

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                callback(true, request.downloadHandler.text);
            }
            else
            {
                callback(false, $"Error: {request.error}");
            }
        }
    }

    /// <summary>
    /// Takes alternating keys and values and returns a flat JSON object of string values. For
    /// example, ("id", "7", "otp", "42") gives {"id": "7", "otp": "42"}, and no arguments give {}.
    /// An odd count throws once the last key has no value.
    /// </summary>
    public static string CreateJson(params string[] keyValuePairs)
    {
        string json = "{";
        for (int i = 0; i < keyValuePairs.Length; i += 2)
        {
            string key = keyValuePairs[i];
            // Backslashes and quotes are escaped, so a value such as a password stays one value.
            string value = keyValuePairs[i + 1].Replace("\\", "\\\\").Replace("\"", "\\\"");
            json += $"\"{key}\": \"{value}\"";
            if (i < keyValuePairs.Length - 2)
                json += ", ";
        }
        json += "}";
        return json;
    }
    
    // Method to refresh token
    public static void RefreshAccessTocken(MonoBehaviour mono, Action action)
    {
        // Authenticates with the current access token. On success the new tokens and expiry are
        // stored and saved before action runs, and nothing runs on failure.
        mono.StartCoroutine(PostAPI(endpoint: "auth/refresh/newToken", (success, response) =>
        {
            if (success)
            {
                RefreshResponse res = JsonUtility.FromJson<RefreshResponse>(response);
                Player.Data.AccessToken = res.accessToken;
                Player.Data.RefreshToken = res.refreshToken;
                Player.Data.AccessTokenExpiresAt = res.expiresAt;
                PlayerInformation.Save();
                Debug.Log("Response: access token refreshed");
                action();
            }
        },Player.Data.AccessToken));
    }

    
    // Method to check if the access token is nearing expiry (e.g., in the next 60 seconds)
    public static bool IsAccessTokenExpired()
    {
        long currentTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); // Current time in seconds
        long bufferTime = 60; // Buffer time to refresh before expiry

        // True from 60 seconds before expiry onward. With AccessTokenExpiresAt = 1000, any current
        // time of 940 or later returns true, and an unset expiry of 0 always returns true.
        return currentTime >= (Player.Data.AccessTokenExpiresAt - bufferTime);
    }
}


public static class JwtDecoder
{
    public static JwtPayload DecodePayload(string token)
    {
        try
        {
            string[] parts = token.Split('.');
            if (parts.Length < 2)
            {
                Debug.LogError("Invalid JWT");
                return null;
            }
            string payload = parts[1];
            // JWT segments use the URL-safe Base64 alphabet without padding, so these swaps and
            // the padding below make the text acceptable to Convert.FromBase64String.
            payload = payload.Replace('-', '+').Replace('_', '/');
            // The length must become a multiple of 4. A 10-character segment (remainder 2) gets
            // "==" and an 11-character one gets "=". A remainder of 1 makes FromBase64String
            // throw, which the catch turns into null.
            switch (payload.Length % 4)
            {
                case 2: payload += "=="; break;
                case 3: payload += "="; break;
            }
            byte[] data = Convert.FromBase64String(payload);
            string decodedString = System.Text.Encoding.UTF8.GetString(data);
            // Convert JSON → C# object
            JwtPayload parsed = JsonUtility.FromJson<JwtPayload>(decodedString);
            return parsed;
        }
        catch (Exception ex)
        {
            Debug.LogError("JWT Decode Error: " + ex.Message);
            return null;
        }
    }
}
