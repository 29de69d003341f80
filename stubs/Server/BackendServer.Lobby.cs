// Stand-in for the game's backend server (not the real server): lobbies, matchmaking queue and matches.
using System.Security.Cryptography;
using System.Text.Json;

namespace ServerStandIn;

public sealed partial class BackendServer
{
    sealed class Lobby
    {
        public string Id, Name, LeaderId;
        public readonly List<string> Members = new();
        public Match Match; // set once the match has started
    }

    readonly Dictionary<string, Lobby> lobbies = new();
    readonly Dictionary<string, Match> matches = new();
    readonly List<(string UserId, long Since)> queue = new();
    readonly Dictionary<string, Match> queueMatches = new(); // userId -> match formed from the queue

    public Match FindMatch(string gameId)
    {
        lock (gate) return matches.GetValueOrDefault(gameId);
    }

    /// <summary>The started matches, newest first (matches are never removed, so the map keeps their order).</summary>
    public List<Match> Matches()
    {
        lock (gate) return matches.Values.Reverse().ToList();
    }

    Lobby LobbyOf(string userId) => lobbies.Values.FirstOrDefault(l => l.Members.Contains(userId));

    Match NewMatch(IEnumerable<string> userIds)
    {
        var match = new Match(userIds.Select(id => (id, usersById[id].CharacterId)).ToList());
        matches[match.GameId] = match;
        return match;
    }

    object Members(Lobby lobby) => lobby.Members.Select(id => new
    {
        userId = id,
        name = usersById[id].Name != "" ? usersById[id].Name : usersById[id].Email,
        isLeader = id == lobby.LeaderId,
    }).ToList();

    static object PlayerJson(MatchPlayer p) =>
        new { userId = p.UserId, secret = p.Secret, characterId = p.CharacterId, clientId = p.ClientId, team = p.Team, _id = p.Id };

    static object TeamJson(Match match, string team) => match.Players.Where(p => p.Team == team)
        .Select(p => new { userId = p.UserId, clientId = p.ClientId, _id = p.Id }).ToList();

    Reply CreateLobby(User user, Dictionary<string, JsonElement> body)
    {
        string name = Str(body, "lobbyName");
        if (string.IsNullOrWhiteSpace(name)) return Ok(new { status = 400, message = "Lobby name required" });
        if (LobbyOf(user.Id) != null) return Ok(new { status = 409, message = "Already in a lobby" });
        string id;
        do id = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(); while (lobbies.ContainsKey(id));
        var lobby = new Lobby { Id = id, Name = name, LeaderId = user.Id };
        lobby.Members.Add(user.Id);
        lobbies[id] = lobby;
        return Ok(new { status = 200, message = "Lobby created", data = new { lobbyId = id, lobbyName = name, isLeader = true } });
    }

    Reply JoinLobby(User user, Dictionary<string, JsonElement> body)
    {
        if (!lobbies.TryGetValue(Str(body, "lobbyId"), out var lobby)) return Ok(new { status = 404, message = "Lobby not found" });
        if (lobby.Match != null) return Ok(new { status = 409, message = "Game already started" });
        var current = LobbyOf(user.Id);
        if (current != null && current != lobby) return Ok(new { status = 409, message = "Already in a lobby" });
        if (current == null) lobby.Members.Add(user.Id);
        return Ok(new
        {
            status = 200, message = "Joined lobby",
            data = new { lobbyId = lobby.Id, lobbyName = lobby.Name, leaderId = lobby.LeaderId, message = $"Joined lobby {lobby.Name}", members = Members(lobby) },
        });
    }

    Reply GetLobbyStatus(User user, Dictionary<string, JsonElement> body)
    {
        if (!lobbies.TryGetValue(Str(body, "lobbyId"), out var lobby)) return Ok(new { status = 404, message = "Lobby not found" });
        if (!lobby.Members.Contains(user.Id)) return Ok(new { status = 403, message = "Not a member of this lobby" });
        var match = lobby.Match;
        if (match == null)
        {
            return Ok(new
            {
                status = 200, message = "Lobby status",
                data = new { inGame = false, lobbyId = lobby.Id, lobbyName = lobby.Name, leaderId = lobby.LeaderId, members = Members(lobby) },
            });
        }
        return Ok(new
        {
            status = 200, message = "Game already started",
            data = new
            {
                inGame = true, lobbyId = lobby.Id, lobbyName = lobby.Name, leaderId = lobby.LeaderId, members = Members(lobby),
                gameId = match.GameId, saltKey = match.SaltKey, serverIP = match.ServerIP,
                secretKey = match.Players.First(p => p.UserId == user.Id).Secret,
                players = match.Players.Select(PlayerJson).ToList(),
            },
        });
    }

    Reply StartMatch(User user, Dictionary<string, JsonElement> body)
    {
        if (!lobbies.TryGetValue(Str(body, "lobbyId"), out var lobby)) return Ok(new { status = 404, data = new { message = "Lobby not found" } });
        if (lobby.LeaderId != user.Id) return Ok(new { status = 403, data = new { message = "Only the leader can start the match" } });
        if (lobby.Match != null) return Ok(new { status = 409, data = new { message = "Game already started" } });
        var match = lobby.Match = NewMatch(lobby.Members);
        return Ok(new
        {
            status = 200,
            data = new
            {
                gameId = match.GameId, saltKey = match.SaltKey,
                players = match.Players.Select(PlayerJson).ToList(),
                teams = new { teamA = TeamJson(match, "A"), teamB = TeamJson(match, "B") },
                totalPlayers = match.Players.Count,
                message = "Match started",
                createdServerResponse = new { ipAddress = match.ServerIP, gameId = match.GameId },
            },
        });
    }

    Reply LeaveLobby(User user, Dictionary<string, JsonElement> body)
    {
        if (!lobbies.TryGetValue(Str(body, "lobbyId"), out var lobby) || !lobby.Members.Contains(user.Id))
            return Ok(new { status = 404, message = "Not in this lobby" });
        if (lobby.Match != null) return Ok(new { status = 400, message = "Game in progress", data = new { gameId = lobby.Match.GameId } });
        lobby.Members.Remove(user.Id);
        if (lobby.Members.Count == 0) lobbies.Remove(lobby.Id);
        else if (lobby.LeaderId == user.Id) lobby.LeaderId = lobby.Members[0];
        return Ok(new { status = 200, message = "Left lobby" });
    }

    Reply FindAMatch(User user)
    {
        if (!queue.Any(q => q.UserId == user.Id))
        {
            queueMatches.Remove(user.Id);
            queue.Add((user.Id, Environment.TickCount64));
        }
        return Ok(new { message = "Searching for match" });
    }

    Reply GetQueueStatus(User user)
    {
        if (queue.Count > 0 && Environment.TickCount64 - queue[0].Since >= 3000)
        {
            var match = NewMatch(queue.Select(q => q.UserId));
            foreach (var q in queue) queueMatches[q.UserId] = match;
            queue.Clear();
        }
        if (queueMatches.TryGetValue(user.Id, out var found))
        {
            var me = found.Players.First(p => p.UserId == user.Id);
            return Ok(new
            {
                inQueue = false, inGame = true, gameId = found.GameId, playerId = user.Id, saltKey = found.SaltKey,
                clientId = me.ClientId.ToString(), serverIP = found.ServerIP, secretKey = me.Secret,
                data = new { gameId = found.GameId, saltKey = found.SaltKey, players = found.Players.Select(PlayerJson).ToList() },
            });
        }
        bool queued = queue.Any(q => q.UserId == user.Id);
        return Ok(new { inQueue = queued, inGame = false });
    }

    Reply CancelSearch(User user)
    {
        queue.RemoveAll(q => q.UserId == user.Id);
        return Ok(new { message = "Removed from queue" });
    }
}
