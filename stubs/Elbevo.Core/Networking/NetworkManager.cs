// Stand-in for the maker's shared game core (Elbevo.Core): the client transport over LiteNetLib.
// On the wire a message is one MessageType byte followed by the message as UTF-8 JSON.
using System;
using System.Collections.Generic;
using System.Text;
using LiteNetLib;
using LiteNetLib.Utils;
using Newtonsoft.Json;

namespace Elbevo.Core.Networking
{
    public enum MessageType : byte
    {
        SendHello,
        SendPlayerJoined,
        SendPlayerLeft,
        SendGameInit,
        Go,
        BroadcastGameState,
        StartGame,
        NotifyIsReady,
        ReplicateData
    }

    /// <summary>A message on the wire; Type is its leading byte.</summary>
    public interface IMessage
    {
        [JsonIgnore]
        MessageType Type { get; }
    }

    /// <summary>Encoding shared by client and server.</summary>
    public static class MessageCodec
    {
        public static void Write(NetDataWriter writer, IMessage message)
        {
            writer.Put((byte)message.Type);
            writer.Put(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
        }

        /// <summary>Reads the type byte and returns the JSON that follows it.</summary>
        public static string Read(NetDataReader reader, out MessageType type)
        {
            type = (MessageType)reader.GetByte();
            return Encoding.UTF8.GetString(reader.GetRemainingBytes());
        }

        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>Client side: one connection to the game server; Poll dispatches on the calling thread.</summary>
    public class NetworkManager
    {
        private readonly EventBasedNetListener _listener = new();
        private readonly NetManager _client;
        private readonly Dictionary<MessageType, Action<int, string>> _handlers = new();
        private NetPeer _server;

        public NetworkManager()
        {
            _client = new NetManager(_listener);
            _listener.NetworkReceiveEvent += OnReceive;
            _listener.PeerConnectedEvent += peer => Console.WriteLine("Connected to game server " + peer);
            _listener.PeerDisconnectedEvent += (peer, info) =>
            {
                Console.WriteLine("Disconnected from game server: " + info.Reason);
                if (peer == _server) _server = null;
            };
        }

        /// <summary>The handler gets the sender's peer id and the message; a later one replaces it.</summary>
        public void Register<T>(MessageType type, Action<int, T> handler)
        {
            _handlers[type] = (peerId, json) => handler(peerId, MessageCodec.Deserialize<T>(json));
        }

        public void Connect(string ip, int port)
        {
            if (!_client.IsRunning) _client.Start();
            _server = _client.Connect(ip, port, CoreConstants.ConnectionKey);
        }

        public void Poll()
        {
            if (_client.IsRunning) _client.PollEvents();
        }

        /// <summary>Reliable and ordered; without a connection it only logs.</summary>
        public void SendToServer(IMessage message)
        {
            if (_server == null || _server.ConnectionState != ConnectionState.Connected)
            {
                Console.WriteLine($"Not connected to a game server, {message.Type} not sent");
                return;
            }

            var writer = new NetDataWriter();
            MessageCodec.Write(writer, message);
            _server.Send(writer, DeliveryMethod.ReliableOrdered);
        }

        public void Disconnect()
        {
            if (_client.IsRunning) _client.Stop();
            _server = null;
        }

        private void OnReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            var json = MessageCodec.Read(reader, out var type);
            reader.Recycle();
            if (_handlers.TryGetValue(type, out var handler))
                handler(peer.Id, json);
            else
                Console.WriteLine("No handler for message " + type);
        }
    }
}
