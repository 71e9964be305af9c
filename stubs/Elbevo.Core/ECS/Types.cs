// Stand-in for the maker's shared game core (Elbevo.Core): ids, input and kinds of things.
using System;
using System.Numerics;

namespace Elbevo.Core.ECS.Types
{
    /// <summary>
    /// Key of a locally predicted spawn: the n-th spawn (_predictionId) of a tick by an owner.
    /// </summary>
    public struct PredictionId : IEquatable<PredictionId>
    {
        public byte _predictionId;
        public int _tick;
        public byte _ownerId;

        public bool Equals(PredictionId other) =>
            _predictionId == other._predictionId && _tick == other._tick && _ownerId == other._ownerId;

        public override bool Equals(object obj) => obj is PredictionId other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(_predictionId, _tick, _ownerId);
        public static bool operator ==(PredictionId a, PredictionId b) => a.Equals(b);
        public static bool operator !=(PredictionId a, PredictionId b) => !a.Equals(b);
        public override string ToString() => $"({_predictionId}, {_tick}, {_ownerId})";
    }

    /// <summary>One player's input for one tick; _tick -1 marks an empty slot.</summary>
    public struct Intent
    {
        public int _tick;
        public Vector2 _move;
        public Vector2 _look;
        public Vector2 _vehicleRot;
        public bool _jump;
        public bool _carry;
        public bool _attack;
        public bool _switchBuddy;
        public bool _destroy;
        public bool _action;
        public bool _switchTask;

        public Intent(int tick, Vector2 move, Vector2 look, Vector2 vehicleRot, bool jump, bool carry, bool attack,
            bool switchBuddy, bool destroy, bool action, bool switchTask)
        {
            _tick = tick;
            _move = move;
            _look = look;
            _vehicleRot = vehicleRot;
            _jump = jump;
            _carry = carry;
            _attack = attack;
            _switchBuddy = switchBuddy;
            _destroy = destroy;
            _action = action;
            _switchTask = switchTask;
        }
    }

    public enum BoxBuildType
    {
        None,
        Pistol,
        Granade,
        Buddy,
        Bazooka,
        SuperBuddy,
        Tank
    }

    public enum WeaponType
    {
        None,
        Pistol,
        Granade,
        Bazooka
    }

    public enum ProjectileType
    {
        Granade,
        Rocket
    }

    public enum ItemType
    {
        Pistol,
        Granade,
        Bazooka
    }

    public enum VehicleType
    {
        Tank
    }
}
