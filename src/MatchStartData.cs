/*
 * Serializable classes that JsonUtility fills from the match-start JSON by field name, so each
 * field name must equal its JSON key. MatchStartResponse wraps MatchStartData, which carries the
 * game and salt identifiers, the player list, both teams, a team tree and the created server's
 * address. The team tree gives each side three numbered entries, and each entry has a map of
 * sixteen numbered positions plus a filled list. Fields missing from the JSON keep their defaults.
 */
using System.Collections.Generic;

[System.Serializable]
public class MatchStartResponse
{
    public int status;
    public MatchStartData data;
}

[System.Serializable]
public class MatchStartData
{
    public string gameId;
    public string saltKey;
    public List<PlayerInfo> players;
    public BothTeam teams;
    public int totalPlayers;
    public TeamTree teamTree;
    public string message;
    public CreatedServerResponse createdServerResponse;
}

[System.Serializable]
public class PlayerInfo
{
    public string userId;
    public string secret;
    public string characterId;
    public int clientId;
    public string team;
    public string _id;
}

[System.Serializable]
public class BothTeam
{
    public List<TeamPlayer> teamA;
    public List<TeamPlayer> teamB;
}

[System.Serializable]
public class TeamPlayer
{
    public string userId;
    public int clientId;
    public string _id;
}

[System.Serializable]
public class TeamTree
{
    public TreeSide A;
    public TreeSide B;
}

[System.Serializable]
public class TreeSide
{
    public PlayerTreeEntry _1;
    public PlayerTreeEntry _2;
    public PlayerTreeEntry _3;
}

[System.Serializable]
public class PlayerTreeEntry
{
    public int player;
    public int index;
    public PositionMap positionMap;
    public List<int> filledTree;
}

[System.Serializable]
public class PositionMap
{
    public int _1;
    public int _2;
    public int _3;
    public int _4;
    public int _5;
    public int _6;
    public int _7;
    public int _8;
    public int _9;
    public int _10;
    public int _11;
    public int _12;
    public int _13;
    public int _14;
    public int _15;
    public int _16;
}

[System.Serializable]
public class CreatedServerResponse
{
    public string ipAddress;
    public string gameId;
}
