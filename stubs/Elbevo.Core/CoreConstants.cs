// Stand-in for the maker's shared game core (Elbevo.Core): values the client and the game server share.
namespace Elbevo.Core
{
    public static class CoreConstants
    {
        /// <summary>Key the game server accepts LiteNetLib connections with.</summary>
        public const string ConnectionKey = "Elbevo";
    }
}
