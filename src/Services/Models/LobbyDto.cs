/*
 * Lobby summary: a host Guid, a host name (empty by default) and a player count.
 */
using System;

namespace Elbevo.Services.Models
{
    public class LobbyDto
    {
        public Guid HostId { get; set; }
        public string HostName { get; set; } = string.Empty;
        public int NumPlayers { get; set; }
    }
}
