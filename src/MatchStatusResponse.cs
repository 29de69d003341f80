/// <summary>
/// Matchmaking status. clientId arrives as a decimal string.
/// </summary>
[System.Serializable]
public class MatchStatusResponse
{
    public string gameId;
    public string playerId;
    public string saltKey;
    public string clientId;
    public bool inGame;
    public bool inQueue;
    public string serverIP;
    public string secretKey;
}
