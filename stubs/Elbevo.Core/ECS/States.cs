// Stand-in for the maker's shared game core (Elbevo.Core): the entity states a World holds.
using System.Linq;
using System.Numerics;
using Elbevo.Core.ECS.Ai;
using Elbevo.Core.ECS.MathTypes;
using Elbevo.Core.ECS.Types;

namespace Elbevo.Core.ECS.Entities
{
    /// <summary>An entity: a server id (0 while only predicted) and its prediction key.</summary>
    public interface IEntity
    {
        byte _id { get; }
        PredictionId _predictionId { get; }
    }

    /// <summary>Marks one-shot things that happened in a tick (shots, ...).</summary>
    public interface IEvent
    {
    }

    internal static class StateCompare
    {
        /// <summary>True when two positions are further apart than rounding can explain.</summary>
        public static bool Apart(Vector3 a, Vector3 b) => Vector3.DistanceSquared(a, b) > 1e-6f;
        public static bool Apart(Vector2 a, Vector2 b) => Vector2.DistanceSquared(a, b) > 1e-6f;
        public static bool Apart(float a, float b) => System.Math.Abs(a - b) > 1e-3f;
    }

    /// <summary>A player's base; its id is the player id.</summary>
    public struct BaseState : IEntity
    {
        public byte _id;
        public PredictionId _predictionId;
        public Vec2 _centerPoint;
        /// <summary>Buddy id per squad slot, 0 for an empty slot.</summary>
        public byte[] _buddyIds;
        /// <summary>Index into _buddyIds of the buddy the player controls, -1 for none.</summary>
        public int _activeBuddyIndex;
        /// <summary>Box id per build slot of the base, 0 for an empty slot.</summary>
        public byte[] _slots;
        public BoxBuildType _boxOrderType;

        byte IEntity._id => _id;
        PredictionId IEntity._predictionId => _predictionId;

        public bool IsDifferent(BaseState other) =>
            _id != other._id || _activeBuddyIndex != other._activeBuddyIndex || _boxOrderType != other._boxOrderType ||
            _centerPoint._x != other._centerPoint._x || _centerPoint._y != other._centerPoint._y ||
            !(_buddyIds ?? new byte[0]).SequenceEqual(other._buddyIds ?? new byte[0]) ||
            !(_slots ?? new byte[0]).SequenceEqual(other._slots ?? new byte[0]);

        /// <summary>Copy that shares no arrays with this one.</summary>
        internal BaseState Copy()
        {
            var copy = this;
            copy._buddyIds = (byte[])_buddyIds?.Clone();
            copy._slots = (byte[])_slots?.Clone();
            return copy;
        }
    }

    public struct BuddyState : IEntity
    {
        public byte _id;
        public PredictionId _predictionId;
        /// <summary>Id of the base (= player) the buddy belongs to.</summary>
        public byte _baseId;
        public Vector3 _position;
        public Vector3 _linearVelocity;
        public bool _isGrounded;
        /// <summary>Facing in radians about Y; 0 faces +Z.</summary>
        public float _yaw;
        public int _health;
        public int _ammo;
        public WeaponType _weaponType;
        /// <summary>Vehicle the buddy rides, 0 on foot.</summary>
        public byte _vehicleId;
        public bool _isCrushed;
        /// <summary>Box the buddy could pick up, 0 for none.</summary>
        public int _boxInRangeId;
        /// <summary>Ticks until the buddy can fire again; a crushed buddy lies this long before it is removed.</summary>
        public int _cooldownTicks;
        public BuddyAi _buddyAi;

        byte IEntity._id => _id;
        PredictionId IEntity._predictionId => _predictionId;

        public bool IsDifferent(BuddyState other) =>
            _id != other._id || _baseId != other._baseId || StateCompare.Apart(_position, other._position) ||
            StateCompare.Apart(_yaw, other._yaw) || _health != other._health || _ammo != other._ammo ||
            _weaponType != other._weaponType || _vehicleId != other._vehicleId || _isCrushed != other._isCrushed ||
            _cooldownTicks != other._cooldownTicks;
    }

    public struct BoxState : IEntity
    {
        public byte _id;
        public PredictionId _predictionId;
        public Vector3 _position;
        public Vector3 _linearVelocity;
        public bool _isGrounded;
        /// <summary>Buddy carrying the box, 0 when not carried.</summary>
        public byte _buddyId;
        public bool _sizeX;
        public bool _sizeY;
        public bool _sizeZ;

        byte IEntity._id => _id;
        PredictionId IEntity._predictionId => _predictionId;

        public bool IsDifferent(BoxState other) =>
            _id != other._id || StateCompare.Apart(_position, other._position) || _buddyId != other._buddyId ||
            _isGrounded != other._isGrounded || _sizeX != other._sizeX || _sizeY != other._sizeY ||
            _sizeZ != other._sizeZ;
    }

    public struct ItemState : IEntity
    {
        public byte _id;
        public PredictionId _predictionId;
        public Vector3 _position;
        public ItemType _itemType;

        byte IEntity._id => _id;
        PredictionId IEntity._predictionId => _predictionId;

        public bool IsDifferent(ItemState other) =>
            _id != other._id || _itemType != other._itemType || StateCompare.Apart(_position, other._position);
    }

    public struct VehicleState : IEntity
    {
        public byte _id;
        public PredictionId _predictionId;
        public VehicleType _vehicleType;
        public Vector3 _position;
        /// <summary>Hull yaw in degrees; 0 faces +Z.</summary>
        public float _rotationBottom;
        /// <summary>Top: X is its yaw in degrees, Y its aim.</summary>
        public Vector2 _rotationTop;

        byte IEntity._id => _id;
        PredictionId IEntity._predictionId => _predictionId;

        public bool IsDifferent(VehicleState other) =>
            _id != other._id || _vehicleType != other._vehicleType || StateCompare.Apart(_position, other._position) ||
            StateCompare.Apart(_rotationBottom, other._rotationBottom) ||
            StateCompare.Apart(_rotationTop, other._rotationTop);
    }

    public struct ProjectileState : IEntity
    {
        public byte _id;
        public PredictionId _predictionId;
        public ProjectileType _projectileType;
        /// <summary>Player who fired it.</summary>
        public byte _ownerId;
        public Vector3 _position;
        public Vector3 _linearVelocity;

        byte IEntity._id => _id;
        PredictionId IEntity._predictionId => _predictionId;

        public bool IsDifferent(ProjectileState other) =>
            _id != other._id || _projectileType != other._projectileType || _ownerId != other._ownerId ||
            _predictionId != other._predictionId || StateCompare.Apart(_position, other._position);
    }
}
