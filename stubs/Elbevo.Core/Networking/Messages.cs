// Stand-in for the maker's shared game core (Elbevo.Core): the messages between client and game
// server, and the snapshot (GameState) they carry.
using System.Collections.Generic;
using System.Linq;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.MathTypes;
using Elbevo.Core.ECS.RendererEvents;
using Elbevo.Core.ECS.Types;
using Elbevo.Core.Networking.Types.Types;

namespace Elbevo.Core.Networking.Types.Types
{
    public class PlayerData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsReady { get; set; }
    }
}

namespace Elbevo.Core.Networking.Types.Lobby
{
    public class LobbyData
    {
        public List<PlayerData> Players { get; set; } = new();
    }

    /// <summary>Server to a joining client: its id and everyone in the match.</summary>
    public class SendHelloMessage : IMessage
    {
        public MessageType Type => MessageType.SendHello;
        public int Id { get; set; }
        public LobbyData LobbyData { get; set; } = new();
    }

    public class SendPlayerJoinedMessage : IMessage
    {
        public MessageType Type => MessageType.SendPlayerJoined;
        public PlayerData PlayerData { get; set; }
    }

    public class SendPlayerLeftMessage : IMessage
    {
        public MessageType Type => MessageType.SendPlayerLeft;
        public int Id { get; set; }
    }

    /// <summary>Client to server: start the match.</summary>
    public class StartGameMessage : IMessage
    {
        public MessageType Type => MessageType.StartGame;
    }
}

namespace Elbevo.Core.Networking.Types.Game
{
    public class PlayerStartData
    {
        public Vec2 _startPosition;
    }

    /// <summary>Server to each client: its player id and how to build the world.</summary>
    public class SendGameInitMessage : IMessage
    {
        public MessageType Type => MessageType.SendGameInit;
        public int Id { get; set; }
        /// <summary>One entry per player (the player count).</summary>
        public List<PlayerStartData> PlayerData { get; set; } = new();
        public string MapName { get; set; }
        public byte StartBuddies { get; set; }
    }

    /// <summary>Client to server: world built.</summary>
    public class NotifyIsReadyMessage : IMessage
    {
        public MessageType Type => MessageType.NotifyIsReady;
    }

    /// <summary>Server to clients: all are ready, start ticking.</summary>
    public class GoMessage : IMessage
    {
        public MessageType Type => MessageType.Go;
    }

    /// <summary>Client to server: its latest intents, with its clock for the round trip.</summary>
    public class ReplicateData : IMessage
    {
        public MessageType Type => MessageType.ReplicateData;
        public List<Intent> Intents { get; set; } = new();
        public float TimeStamp { get; set; }

        public ReplicateData()
        {
        }

        public ReplicateData(List<Intent> intents, float timeStamp)
        {
            Intents = intents;
            TimeStamp = timeStamp;
        }
    }

    /// <summary>Server to clients: the world after Tick; TimeStamp echoes the client's last one.</summary>
    public class BroadcastGameStateMessage : IMessage
    {
        public MessageType Type => MessageType.BroadcastGameState;
        public int Tick { get; set; }
        public float TimeStamp { get; set; }
        public GameState GameState { get; set; }
    }

    /// <summary>A world's live entities (arrays as long as the counts), height map and shots.</summary>
    public class GameState
    {
        public BaseState[] Bases;
        public BuddyState[] Buddies;
        public BoxState[] Boxes;
        public ItemState[] Items;
        public VehicleState[] Vehicles;
        public ProjectileState[] Projectiles;
        public byte[,] HeightMap;
        public List<RendererShootEvent> RendererShootEvents;

        public static GameState From(World world) => new()
        {
            Bases = world._bases.Take(world._baseCount).Select(b => b.Copy()).ToArray(),
            Buddies = world._buddies.Take(world._buddyCount).ToArray(),
            Boxes = world._boxes.Take(world._boxCount).ToArray(),
            Items = world._items.Take(world._itemCount).ToArray(),
            Vehicles = world._vehicles.Take(world._vehicleCount).ToArray(),
            Projectiles = world._projectiles.Take(world._projectileCount).ToArray(),
            HeightMap = (byte[,])world._heightMap.Clone(),
            RendererShootEvents = new List<RendererShootEvent>(world._rendererShootEvents)
        };
    }
}
