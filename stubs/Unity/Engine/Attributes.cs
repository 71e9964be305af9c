// Stand-in for UnityEngine's script attributes and the Space enum (Unity is not here): markers the
// scripts carry; DefaultExecutionOrder orders Awake during a scene load.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    /// <summary>
    /// Lower orders wake first when a scene loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    public enum Space
    {
        World
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>
    /// Only here because a script imports this namespace; nothing reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
    }
}
