using System;

namespace APIResponses
{
    /// <summary>
    /// The body carries its own status; 200 means the lobby was made.
    /// </summary>
    [Serializable]
    public class CreateLobbyResponse
    {
        public int status;
        public string message;
        public CreateLobbyData data;
    }

    [Serializable]
    public class CreateLobbyData
    {
        public string lobbyId;
        public string lobbyName;
        public bool isLeader;
    }
}
