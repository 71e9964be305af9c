/*
 * Lobbies keyed by Guid; ScreenManager turns each entry into one browser row.
 */
using System;
using System.Collections.Generic;

namespace Elbevo.Services.Models
{
    public class LobbyListDto
    {
        public Dictionary<Guid, LobbyDto> Lobbies { get; set; }
    }
}
