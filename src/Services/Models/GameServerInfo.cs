/*
 * Game server address and port, with Ip defaulting to an empty string.
 */
namespace Elbevo.Services.Models
{
    public class GameServerInfo
    {
        public string Ip { get; set; } = string.Empty;
        public int Port { get; set; }
    }
}
