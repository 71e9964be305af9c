/*
 * Holds a single count of won games and has no behaviour.
 */
namespace Elbevo.Services.Models
{
    public class InitPlayerData
    {
        public int WonGames { get; set; }
    }
}
