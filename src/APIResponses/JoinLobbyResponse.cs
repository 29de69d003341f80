using System;

namespace APIResponses
{
    [Serializable]
    public class JoinLobbyResponse
    {
        public int status;
        public string message;
        public JoinLobbyData data;
    }

    [Serializable]
    public class JoinLobbyData
    {
        public string lobbyId;
        public string lobbyName;
        public string leaderId;
        public string message;
        public Member[] members;
    }
}
