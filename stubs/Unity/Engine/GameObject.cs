// Stand-in for UnityEngine's GameObject, Component, Behaviour and MonoBehaviour (Unity is not
// here), plus the stand-in's Prefab: objects in a scene hierarchy whose scripts the Player drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new();
        internal bool _activeSelf = true;
        internal bool _prefab;
        internal Scene _scene;

        /// <summary>
        /// The new object belongs to the scene being built, otherwise to the active scene.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            _scene = Player.CurrentScene;
            transform = new Transform();
            Attach(transform);
            Player.s_objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public Scene scene => _scene;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform._parent is null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf != value)
            {
                _activeSelf = value;
                Player.Refresh(this);
            }
        }

        /// <summary>
        /// Adds the component; a script wakes at once when the object is active, or after the
        /// scene's sceneLoaded when added while a scene is being built.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                Player.Wake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        /// <summary>
        /// Adds the component without waking it; null UnityEvent fields are created here.
        /// </summary>
        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            foreach (var field in Player.Info(component.GetType()).Events)
            {
                if (field.GetValue(component) == null)
                {
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
            }
            if (component is MonoBehaviour behaviour)
            {
                Player.s_behaviours.Add(behaviour);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    if (this is MonoBehaviour behaviour)
                    {
                        Player.Wake(behaviour);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scripts: the Player calls their private Awake, OnEnable, Start, Update, LateUpdate, OnGUI
    /// and OnDestroy methods.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        internal bool _running;

        /// <summary>
        /// Runs the routine up to its first yield now, then one step a frame after Update while
        /// the object is active.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{gameObject.name}' is inactive!");
                return;
            }
            Player.StartRoutine(this, routine);
        }

        /// <summary>
        /// Calls the named method of this script (private ones too) once the delay has passed.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            MethodInfo method = null;
            for (var type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            }
            if (method == null)
            {
                Debug.LogError($"Trying to Invoke method: {GetType().Name}.{methodName} couldn't be called.");
                return;
            }
            Player.AddTimer(this, method, Time.time + time);
        }
    }

    /// <summary>
    /// The stand-in's prefabs: GameObjects kept out of every scene, never woken or updated, for
    /// Object.Instantiate to copy. Children parented under a prefab become part of it.
    /// </summary>
    public static class Prefab
    {
        public static GameObject Create(string name)
        {
            var go = new GameObject(name);
            go._prefab = true;
            go._scene = default;
            return go;
        }
    }
}
