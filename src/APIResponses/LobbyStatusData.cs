using System;

namespace APIResponses
{
    /// <summary>
    /// Before the match only the lobby fields are filled; once it has started, inGame is set and
    /// the connection fields and players arrive too.
    /// </summary>
    [Serializable]
    public class LobbyStatusData
    {
        public bool inGame;
        public string lobbyId;
        public string lobbyName;
        public string leaderId;
        public string gameId;
        public string saltKey;
        public string serverIP;
        public string secretKey;
        public Member[] members;
        public PlayerInfo[] players;
    }
}
