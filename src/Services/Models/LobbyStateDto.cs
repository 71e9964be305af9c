/*
 * A lobby's host and its player list. Players is null until set, and ScreenManager treats null as
 * an empty list.
 */
using System;
using System.Collections.Generic;

namespace Elbevo.Services.Models
{
    public class LobbyStateDto
    {
        public Guid HostId { get; set; }
        public string HostName { get; set; } = string.Empty;
        public List<PlayerDto> Players { get; set; }
    }
}
