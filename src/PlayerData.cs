/*
 * Holds the signed-in player's session in static fields and stores it as JSON files. Player.Data
 * carries the account, token and match identifiers. PlayerInformation and LobbyInformation write
 * and read Player.Data and WholeGameServerData.Lobby under the persistent data path.
 * Player.ClearData resets match and lobby state and the connected flag, but leaves Player.Data and
 * its tokens in place.
 */
using System.IO;
using APIResponses;
using UnityEngine;

public static class StaticData
{
    public static int Port { get; set; } = 9051;
    public static bool Connected { get; set; } = false;

}

public static class Player
{
    public static void ClearData()
    {
        WholeGameServerData.Clear();
        StaticData.Connected = false;
    }
    public static PlayerData Data = new PlayerData();
}

public class PlayerData
{
    public string Email;
    public string UserId;
    public byte Client;
    public CharacterDetail CharacterDetail;
    public string AccessToken;
    public string RefreshToken;
    public long AccessTokenExpiresAt;
    public string ServerIP;
    public string SecretKey;
    public string GameId;
    public string PlayerId;
    public string SaltKey;
}

public class LobbyData
{
    public string LobbyId;
    public string LobbyName;
    public string LeaderId;
    public bool IsLeader;
}

public static class PlayerInformation
{
    public static string playerDataPath = Path.Combine(Application.persistentDataPath, "Player.data");
    public static void Save()
    {
        string playerDataString = JsonUtility.ToJson(Player.Data);
        // Overwrites any earlier save, and JsonUtility writes only public serializable fields.
        File.WriteAllText(playerDataPath, playerDataString);
    }

    /// <summary>
    /// Returns null when nothing was saved. It does not assign Player.Data, so the caller must.
    /// </summary>
    public static PlayerData Load()
    {
        if (!File.Exists(playerDataPath)) return null;
        return JsonUtility.FromJson<PlayerData>(File.ReadAllText(playerDataPath));
    }
}

public static class LobbyInformation
{
    public static string lobbyDataPath = Path.Combine(Application.persistentDataPath, "Lobby.data");
    public static void Save()
    {
        string lobbyDataString = JsonUtility.ToJson(WholeGameServerData.Lobby);
        File.WriteAllText(lobbyDataPath, lobbyDataString);
    }

    public static LobbyData Load()
    {
        if (!File.Exists(lobbyDataPath)) return null;
        return JsonUtility.FromJson<LobbyData>(File.ReadAllText(lobbyDataPath));
    }
}
