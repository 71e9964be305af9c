// Stand-in for UnityEngine.InputSystem's PlayerInput, PlayerInputManager and Mouse (the Input System
// package; Unity is not here): one keyboard and mouse, joined as a player on its first button press.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A woken PlayerInput is a joined player until it is destroyed.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        private static readonly List<PlayerInput> s_all = new();

        public InputActionAsset actions;

        public static IReadOnlyList<PlayerInput> all => s_all;

        /// <summary>
        /// The keyboard and mouse is the only device here.
        /// </summary>
        public string currentControlScheme => "Keyboard&Mouse";

        private void Awake() => s_all.Add(this);
        private void OnDestroy() => s_all.Remove(this);
    }

    /// <summary>
    /// Joining is on from the start. A device button press (Input.Press) while joining is on and
    /// no player holds the keyboard yet instantiates playerPrefab with its own copy of the actions
    /// and raises onPlayerJoined.
    /// </summary>
    public class PlayerInputManager : MonoBehaviour
    {
        private bool _joiningEnabled = true;

        public GameObject playerPrefab;

        public static PlayerInputManager instance { get; private set; }

        public event Action<PlayerInput> onPlayerJoined;

        public void EnableJoining() => _joiningEnabled = true;
        public void DisableJoining() => _joiningEnabled = false;

        private void Awake()
        {
            instance = this;
            Input.DevicePressed += OnDeviceButton;
        }

        private void OnDestroy()
        {
            Input.DevicePressed -= OnDeviceButton;
            if (instance == this)
            {
                instance = null;
            }
        }

        private void OnDeviceButton()
        {
            if (!_joiningEnabled || PlayerInput.all.Count > 0)
            {
                return;
            }
            var player = Instantiate(playerPrefab).GetComponent<PlayerInput>();
            player.actions = player.actions?.Copy();
            onPlayerJoined?.Invoke(player);
        }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        /// <summary>
        /// Starts in the middle of the 1920x1080 screen.
        /// </summary>
        public Vector2Control position { get; } = new Vector2Control(new Vector2(960, 540));
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        private Vector2 _value;

        internal Vector2Control(Vector2 value) => _value = value;

        public Vector2 ReadValue() => _value;

        /// <summary>
        /// Stand-in only: moves the control, as the device would.
        /// </summary>
        public void Set(Vector2 value) => _value = value;
    }
}
