using System;

namespace APIResponses
{
    /// <summary>
    /// data.gameId is only sent when the player cannot leave because its game is running.
    /// </summary>
    [Serializable]
    public class LeaveLobbyResponse
    {
        public int status;
        public string message;
        public LeaveLobbyData data;
    }

    [Serializable]
    public class LeaveLobbyData
    {
        public string gameId;
    }
}
