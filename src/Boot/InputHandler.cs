/*
 * Wraps a PlayerInputManager so other code can learn when a player joins and can turn joining on
 * or off. SetPlayerInputManager must run before SetAcceptInput, which otherwise calls into a null
 * manager; each join stores the PlayerInput and raises OnInputConnected.
 */
using Elbevo.Services.Interfaces;
using UnityEngine.InputSystem;

namespace Elbevo.Boot
{
    public class InputHandler
        : IInputHandler
    {
        private PlayerInputManager _playerInputManager;
        public PlayerInputManager PlayerInputManager => _playerInputManager;

        public void SetPlayerInputManager(PlayerInputManager playerInputManager)
        {
            _playerInputManager = playerInputManager;
            _playerInputManager.onPlayerJoined += OnPlayerJoined;
            
        }

        public PlayerInput PlayerInput { get; private set;}
        public void OnPlayerJoined(PlayerInput playerInput)
        {
            // A later join replaces the stored PlayerInput, so only the most recent player is
            // kept.
            PlayerInput = playerInput;
            OnInputConnected?.Invoke();
        }
        public event System.Action OnInputConnected;
        public void SetAcceptInput(bool isActive)
        {
            if(isActive)
                _playerInputManager.EnableJoining();
            else
                _playerInputManager.DisableJoining();        
        }
    }
}
