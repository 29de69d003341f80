using System;

namespace APIResponses
{
    [Serializable]
    public class LobbyStatusResponse
    {
        public int status;
        public string message;
        public LobbyStatusData data;
    }
}
