// Stand-in for UnityEngine.InputSystem's actions (the Input System package; Unity is not here): an
// asset read from .inputactions JSON whose actions hold a value set by Simulate and raise performed.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only the maps and their action names are read; bindings and control schemes are data for
    /// Unity, here actions are driven by InputAction.Simulate.
    /// </summary>
    public class InputActionAsset
    {
        private readonly Dictionary<string, InputActionMap> _maps = new();
        private string _json;

        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset { _json = json };
            foreach (var map in JObject.Parse(json)["maps"] ?? new JArray())
            {
                var actionMap = new InputActionMap();
                foreach (var action in map["actions"] ?? new JArray())
                {
                    actionMap._actions[(string)action["name"]] = new InputAction();
                }
                asset._maps[(string)map["name"]] = actionMap;
            }
            return asset;
        }

        /// <summary>
        /// The action of that name in any map; throws KeyNotFoundException when there is none.
        /// </summary>
        public InputAction this[string actionName]
        {
            get
            {
                foreach (var map in _maps.Values)
                {
                    if (map._actions.TryGetValue(actionName, out var action))
                    {
                        return action;
                    }
                }
                throw new KeyNotFoundException($"Cannot find action '{actionName}'");
            }
        }

        /// <summary>
        /// Null when the asset has no map of that name.
        /// </summary>
        public InputActionMap FindActionMap(string name) => _maps.TryGetValue(name, out var map) ? map : null;

        /// <summary>
        /// A fresh asset from the same JSON, as each joined player gets its own actions.
        /// </summary>
        internal InputActionAsset Copy() => FromJson(_json);
    }

    public class InputActionMap
    {
        internal readonly Dictionary<string, InputAction> _actions = new();

        /// <summary>
        /// The stand-in's actions are always live (a joined PlayerInput enables its map in Unity),
        /// so this has nothing to switch on.
        /// </summary>
        public void Enable()
        {
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
        }

        private float _x;
        private float _y;

        public event Action<CallbackContext> performed;

        /// <summary>
        /// The held value: a Vector2 (x, y) or a float (x).
        /// </summary>
        public T ReadValue<T>() where T : struct
        {
            if (typeof(T) == typeof(Vector2))
            {
                return (T)(object)new Vector2(_x, _y);
            }
            if (typeof(T) == typeof(float))
            {
                return (T)(object)_x;
            }
            throw new InvalidOperationException($"Cannot read value of type {typeof(T).Name} from an action");
        }

        /// <summary>
        /// Stand-in only: holds the value (Vector2 x, y or float x) and raises performed when it is
        /// not zero. Each listener's exception is logged and the others still run, as in Unity.
        /// </summary>
        public void Simulate(float x, float y)
        {
            _x = x;
            _y = y;
            if (x == 0 && y == 0)
            {
                return;
            }
            foreach (var listener in performed?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    ((Action<CallbackContext>)listener)(new CallbackContext());
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
