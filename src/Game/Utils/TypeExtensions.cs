/*
 * Converts vectors and quaternions between Unity types and System.Numerics types component by
 * component. The To methods go from Unity to System.Numerics, and the From methods convert back.
 * Bare Vector3, Vector2 and Quaternion in this file mean the System.Numerics types.
 */
using System.Numerics;
using Quaternion = System.Numerics.Quaternion;

namespace Elbevo.Game.Utils
{
    public static class TypeExtensions
    {
        public static Vector3 ToVec3(this UnityEngine.Vector3 data) => new Vector3(data.x, data.y, data.z);
        public static UnityEngine.Vector3 FromVec3(this Vector3 data) => new UnityEngine.Vector3(data.X, data.Y, data.Z);
        
        public static Vector2 ToVec2(this UnityEngine.Vector2 data) => new Vector2(data.x, data.y);
        public static UnityEngine.Vector2 FromVec2(this Vector2 data) => new UnityEngine.Vector2(data.X, data.Y);

        public static Quaternion ToQuat(this UnityEngine.Quaternion data) => new Quaternion(data.x, data.y, data.z, data.w);
        public static UnityEngine.Quaternion FromQuat(this Quaternion data) => new UnityEngine.Quaternion(data.X , data.Y, data.Z, data.W);
    }
}
