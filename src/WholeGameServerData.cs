/*
 * Shared static store for the current match response, this player's entry and the lobby details.
 * Clear resets all three and replaces Lobby with an empty object rather than null.
 */
using UnityEngine;

public static class WholeGameServerData
{  
    public static MatchStartResponse GameServerData;
    public static PlayerInfo ThisPlayerInfo;
    public static LobbyData Lobby = new LobbyData();

    public static void SetPlayerInfo(PlayerInfo playerInfo)
    {
        ThisPlayerInfo = playerInfo;
    }
    
    public static void Clear()
    {
        Lobby = new LobbyData();
        GameServerData = null;
        ThisPlayerInfo = null;
    }
}
