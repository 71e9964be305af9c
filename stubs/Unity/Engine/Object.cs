// Stand-in for UnityEngine's Object (Unity is not here): false and == null once destroyed, Destroy
// at the end of the frame, Instantiate copying a hierarchy and its components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_copiedFields = new();

        internal bool _destroyed;

        private string _name;

        /// <summary>
        /// A component's name is its GameObject's.
        /// </summary>
        public string name
        {
            get => this is Component component ? component.gameObject?.name : _name;
            set => _name = value;
        }

        public static implicit operator bool(Object obj) => obj is not null && !obj._destroyed;

        /// <summary>
        /// A destroyed object equals null, as in Unity.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            return aLive && bLive ? ReferenceEquals(a, b) : aLive == bLive;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Queues the object (a GameObject with its children, or a component) to be destroyed at
        /// the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                Player.QueueDestroy(obj);
            }
        }

        public static T Instantiate<T>(T original) where T : Object => Copy(original, null, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Copy(original, position, rotation);

        /// <summary>
        /// Copies the original's GameObject and children into the current scene, then wakes the
        /// copy. Components get a copy of their fields; references into the copied hierarchy point
        /// at the copies, arrays and lists are new, UnityEvents are fresh. A component original
        /// returns the copy's matching component.
        /// </summary>
        private static T Copy<T>(T original, Vector3? position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Only GameObjects and components can be instantiated");
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var copy = CopyHierarchy(source, null, map, pairs);
            foreach (var (from, to) in pairs)
            {
                foreach (var field in CopiedFields(from.GetType()))
                {
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
                if (from is Behaviour behaviour)
                {
                    ((Behaviour)to)._enabled = behaviour._enabled;
                }
            }

            copy.name = source.name + "(Clone)";
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            Player.Refresh(copy);
            return (T)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map,
            List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name);
            go._activeSelf = source._activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyLocal(source.transform, parent);
            foreach (var component in source._components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                go.Attach(copy);
                map[component] = copy;
                pairs.Add((component, copy));
            }
            foreach (var child in source.transform._children)
            {
                CopyHierarchy(child.gameObject, go.transform, map, pairs);
            }
            return go;
        }

        /// <summary>
        /// Instance fields below the engine's base classes that a copy takes over: not readonly,
        /// not [NonSerialized], not UnityEvents.
        /// </summary>
        private static FieldInfo[] CopiedFields(Type type)
        {
            if (!s_copiedFields.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && !typeof(UnityEventBase).IsAssignableFrom(field.FieldType))
                        {
                            list.Add(field);
                        }
                    }
                }
                s_copiedFields[type] = fields = list.ToArray();
            }
            return fields;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
                case IList list when list.GetType().IsGenericType && list.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                    return listCopy;
                default:
                    return value;
            }
        }
    }
}
