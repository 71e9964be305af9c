// Stand-in for UnityEngine.SceneManagement (Unity is not here): scenes are built by code registered
// under their names, loaded at the start of the next frame, and unloaded by destroying their objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        private readonly Data _data;

        internal Scene(string name)
        {
            _data = new Data { Name = name, Loaded = true };
        }

        public string name => _data?.Name;
        public bool isLoaded => _data is { Loaded: true };

        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return _data == null
                ? Array.Empty<GameObject>()
                : Player.s_objects.Where(go => go._scene == self && go.transform.parent is null).ToArray();
        }

        internal void MarkUnloaded() => _data.Loaded = false;

        public static bool operator ==(Scene a, Scene b) => a._data == b._data;
        public static bool operator !=(Scene a, Scene b) => a._data != b._data;
        public override bool Equals(object other) => other is Scene scene && scene == this;
        public override int GetHashCode() => _data?.GetHashCode() ?? 0;

        private sealed class Data
        {
            public string Name;
            public bool Loaded;
        }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> s_builders = new();
        private static readonly List<Scene> s_loaded = new();
        private static readonly List<(string name, LoadSceneMode mode)> s_queue = new();
        private static Scene s_active;

        /// <summary>
        /// Raised after a scene's objects are built and before any of them wakes.
        /// </summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// The stand-in's scene "file": build creates the scene's objects when it loads.
        /// </summary>
        public static void RegisterScene(string name, Action build) => s_builders[name] = build;

        /// <summary>
        /// Queues the load for the start of the next frame. Single unloads the other scenes and
        /// makes this one active; the first scene loaded becomes active too.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!s_builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been registered");
                return;
            }
            s_queue.Add((sceneName, mode));
        }

        public static int sceneCount => s_loaded.Count;
        public static Scene GetSceneAt(int index) => s_loaded[index];
        public static Scene GetActiveScene() => s_active;
        public static Scene GetSceneByName(string name) => s_loaded.FirstOrDefault(scene => scene.name == name);

        /// <summary>
        /// The scene stops being loaded now; its objects are destroyed at the end of the frame.
        /// </summary>
        public static void UnloadSceneAsync(string sceneName)
        {
            var scene = GetSceneByName(sceneName);
            if (scene.isLoaded)
            {
                Unload(scene);
            }
        }

        /// <summary>
        /// Loads asked for while a scene wakes (as EnsureBootLoaded does) are done in the same
        /// frame, before any Start.
        /// </summary>
        internal static void LoadQueued()
        {
            while (s_queue.Count > 0)
            {
                var (name, mode) = s_queue[0];
                s_queue.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var loaded in s_loaded.ToArray())
                    {
                        Unload(loaded);
                    }
                    Player.FlushDestroy();
                }

                var scene = new Scene(name);
                s_loaded.Add(scene);
                if (mode == LoadSceneMode.Single || !s_active.isLoaded)
                {
                    s_active = scene;
                }
                Player.Build(scene, s_builders[name]);
                Time.LevelLoaded();
                try
                {
                    sceneLoaded?.Invoke(scene, mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                Player.WakePending();
            }
        }

        internal static void UnloadAll()
        {
            s_queue.Clear();
            foreach (var scene in s_loaded.ToArray())
            {
                Unload(scene);
            }
        }

        private static void Unload(Scene scene)
        {
            foreach (var go in scene.GetRootGameObjects())
            {
                Object.Destroy(go);
            }
            scene.MarkUnloaded();
            s_loaded.Remove(scene);
            if (s_active == scene)
            {
                s_active = s_loaded.FirstOrDefault();
            }
        }
    }
}
