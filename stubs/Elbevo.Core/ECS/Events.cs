// Stand-in for the maker's shared game core (Elbevo.Core): what the rules ask for in a tick
// (spawns, despawns) and what the renderer should play (shots).
using System.Numerics;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;

namespace Elbevo.Core.ECS.Events
{
    /// <summary>A request to spawn; an id provider turns it into an entity.</summary>
    public abstract class SpawnEvent
    {
        public Vector3 Position { get; set; }
    }

    /// <summary>A request to remove the entity with EntityId.</summary>
    public abstract class DespawnEvent
    {
        public byte EntityId { get; set; }
    }
}

namespace Elbevo.Core.ECS.Events.SpawnEvents
{
    public class ItemSpawnEvent : SpawnEvent
    {
        public ItemType Type { get; set; }
    }

    public class VehicleSpawnEvent : SpawnEvent
    {
        public VehicleType Type { get; set; }
    }

    public class BuddySpawnEvent : SpawnEvent
    {
        public byte PlayerId { get; set; }
        public bool IsSuperBuddy { get; set; }
    }

    public class ProjectileSpawnEvent : SpawnEvent
    {
        public Vector3 LinearVelocity { get; set; }
        public ProjectileType Type { get; set; }
        /// <summary>Player who fired; the server builds the same PredictionId as the client from it.</summary>
        public byte OwnerId { get; set; }
    }

    public class BoxSpawnEvent : SpawnEvent
    {
    }
}

namespace Elbevo.Core.ECS.Events.DespawnEvents
{
    public class ItemDespawnEvent : DespawnEvent
    {
    }

    public class VehicleDespawnEvent : DespawnEvent
    {
    }

    public class BuddyDespawnEvent : DespawnEvent
    {
    }

    public class ProjectileDespawnEvent : DespawnEvent
    {
    }

    public class BoxDespawnEvent : DespawnEvent
    {
    }
}

namespace Elbevo.Core.ECS.RendererEvents
{
    /// <summary>A hitscan shot for the renderer to draw as a tracer.</summary>
    public struct RendererShootEvent : IEvent
    {
        public byte _ownerId;
        public Vector3 _origin;
        public Vector3 _direction;
        public float _length;
    }
}
