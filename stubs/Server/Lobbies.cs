// Stand-in for the lobby service (not here): lobbies of up to 4 players kept in memory under one lock.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elbevo.Server
{
    public record PlayerDto(Guid PlayerId, string PlayerName);

    public record LobbyState(Guid HostId, string HostName, List<PlayerDto> Players);

    public record LobbyInfo(Guid HostId, string HostName, int NumPlayers);

    /// <summary>
    /// What a lobby call did: its message for the caller, and for the pushes the lobby, its state
    /// afterwards (null when the lobby is gone) and the leaver's hub connection (null if none).
    /// </summary>
    public record Outcome(bool Success, string Message, Guid LobbyId = default, LobbyState State = null,
        string ConnectionId = null);

    /// <summary>
    /// The lobbies. The host is always the first player, so a leaving host hands the lobby on to
    /// the next player; the last player leaving removes it. A player is in one lobby at most, and
    /// stays in it after the start until they leave.
    /// </summary>
    public class Lobbies
    {
        public const int MaxPlayers = 4;

        private readonly object _lock = new object();
        private readonly Dictionary<Guid, List<PlayerDto>> _players = new Dictionary<Guid, List<PlayerDto>>();
        private readonly HashSet<Guid> _started = new HashSet<Guid>();
        private readonly Dictionary<Guid, string> _connections = new Dictionary<Guid, string>();

        public Dictionary<Guid, LobbyInfo> List()
        {
            lock (_lock)
            {
                return _players.Where(l => !_started.Contains(l.Key))
                    .ToDictionary(l => l.Key, l => new LobbyInfo(l.Value[0].PlayerId, l.Value[0].PlayerName, l.Value.Count));
            }
        }

        public Outcome Create(PlayerDto player)
        {
            lock (_lock)
            {
                if (Find(player.PlayerId) != Guid.Empty)
                    return new Outcome(false, "Already in a lobby");

                var id = Guid.NewGuid();
                _players[id] = new List<PlayerDto> { player };
                return new Outcome(true, "Lobby created", id);
            }
        }

        public Outcome Join(Guid id, PlayerDto player)
        {
            lock (_lock)
            {
                if (Find(player.PlayerId) != Guid.Empty)
                    return new Outcome(false, "Already in a lobby");
                if (!_players.TryGetValue(id, out var players))
                    return new Outcome(false, "No such lobby");
                if (_started.Contains(id))
                    return new Outcome(false, "The game has started");
                if (players.Count >= MaxPlayers)
                    return new Outcome(false, "The lobby is full");

                players.Add(player);
                return new Outcome(true, "Joined", id);
            }
        }

        public Outcome Leave(Guid playerId)
        {
            lock (_lock)
            {
                var id = Find(playerId);
                if (id == Guid.Empty)
                    return new Outcome(false, "Not in a lobby");

                var players = _players[id];
                players.RemoveAll(p => p.PlayerId == playerId);
                _connections.Remove(playerId, out var connectionId);
                if (players.Count == 0)
                {
                    _players.Remove(id);
                    _started.Remove(id);
                    return new Outcome(true, "Left", id, null, connectionId);
                }
                return new Outcome(true, "Left", id, State(players), connectionId);
            }
        }

        public Outcome Start(Guid playerId)
        {
            lock (_lock)
            {
                var id = Find(playerId);
                if (id == Guid.Empty)
                    return new Outcome(false, "Not in a lobby");
                if (_players[id][0].PlayerId != playerId)
                    return new Outcome(false, "Only the host can start");
                if (!_started.Add(id))
                    return new Outcome(false, "The game has started");

                return new Outcome(true, "Started", id);
            }
        }

        /// <summary>
        /// Notes the hub connection of a lobby member; returns the lobby's state and whether the
        /// player is its host, or null state when the player is not in that lobby.
        /// </summary>
        public LobbyState Connect(Guid id, Guid playerId, string connectionId, out bool isHost)
        {
            lock (_lock)
            {
                isHost = false;
                if (!_players.TryGetValue(id, out var players) || !players.Any(p => p.PlayerId == playerId))
                    return null;

                _connections[playerId] = connectionId;
                isHost = players[0].PlayerId == playerId;
                return State(players);
            }
        }

        private Guid Find(Guid playerId)
            => _players.FirstOrDefault(l => l.Value.Any(p => p.PlayerId == playerId)).Key;

        private static LobbyState State(List<PlayerDto> players)
            => new LobbyState(players[0].PlayerId, players[0].PlayerName, players.ToList());
    }
}
