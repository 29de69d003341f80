// Stand-in for the game's backend server (not the real server): a started match and its players.
using System.Security.Cryptography;

namespace ServerStandIn;

public sealed class MatchPlayer
{
    public string UserId { get; init; }
    public string Secret { get; init; }
    public string CharacterId { get; init; }
    public int ClientId { get; init; }
    public string Team { get; init; }
    public string Id { get; init; }
}

public sealed class Match
{
    const string Alphanumeric = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    public string GameId { get; }
    public string SaltKey { get; }
    public string ServerIP { get; } = "127.0.0.1";
    public IReadOnlyList<MatchPlayer> Players { get; }

    // Players get client ids 1, 2, ... in the given order and alternate between teams A and B.
    internal Match(IReadOnlyList<(string UserId, string CharacterId)> members)
    {
        GameId = RandomNumberGenerator.GetHexString(24, lowercase: true);
        SaltKey = RandomNumberGenerator.GetString(Alphanumeric, 16);
        Players = members.Select((m, i) => new MatchPlayer
        {
            UserId = m.UserId,
            Secret = RandomNumberGenerator.GetString(Alphanumeric, 32),
            CharacterId = m.CharacterId,
            ClientId = i + 1,
            Team = i % 2 == 0 ? "A" : "B",
            Id = RandomNumberGenerator.GetHexString(24, lowercase: true),
        }).ToList();
    }
}
