using System;
using UnityEngine.InputSystem;

namespace Elbevo.Services.Interfaces
{
    /// <summary>
    /// Joins input devices through the PlayerInputManager and keeps the joined player's input.
    /// </summary>
    public interface IInputHandler
    {
        PlayerInput PlayerInput { get; }
        event Action OnInputConnected;
        void SetPlayerInputManager(PlayerInputManager playerInputManager);
        void SetAcceptInput(bool isActive);
    }
}
