/*
 * One player's Guid and display name, with the name defaulting to empty.
 */
using System;

namespace Elbevo.Services.Models
{
    public class PlayerDto
    {
        public Guid PlayerId { get; set; }
        public string PlayerName { get; set; } = string.Empty;
    }
}
