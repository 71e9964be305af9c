// Stand-in for the maker's shared game core (Elbevo.Core): small math helpers on System.Numerics.
using System.Numerics;

namespace Elbevo.Core.ECS.MathTypes
{
    /// <summary>A point on the map: _x is world X, _y is world Z.</summary>
    public struct Vec2
    {
        public float _x;
        public float _y;

        public override string ToString() => $"({_x}, {_y})";
    }
}

namespace Elbevo.Core.ECS.Extensions
{
    public static class VectorExtensions
    {
        /// <summary>Unit vector in the same direction; zero stays zero.</summary>
        public static Vector2 Normalized(this Vector2 v)
        {
            var length = v.Length();
            return length > 1e-6f ? v / length : Vector2.Zero;
        }
    }
}
