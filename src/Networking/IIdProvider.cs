using Elbevo.Core.ECS.Entities;

namespace Elbevo.Networking
{
    /// <summary>
    /// Turns a step's spawn and despawn events into entities with ids.
    /// </summary>
    public interface IIdProvider
    {
        void ProcessSpawnsAndDespawns(World world);
    }
}
