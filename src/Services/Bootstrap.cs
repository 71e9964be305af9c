/*
 * Hands the scene's PlayerInputManager and AudioPlayer to the injected input and audio services,
 * then initialises the lobby client. The MainMenu scene is loaded additively only when this
 * object's scene is the active one. The lobby client is stopped again when this object is
 * destroyed.
 */
using Elbevo.Game;
using Elbevo.Services.Interfaces;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Elbevo.Services
{
    public class Bootstrap : MonoBehaviour
    {
        [Inject] private IInputHandler _inputHandler;
        [Inject] private ILobbyClient _lobbyClient;
        [Inject] private IAudioManager _audioManager;
        
        [SerializeField] private PlayerInputManager playerInputManager;
        [SerializeField] private AudioPlayer audioPlayer;

        private void Awake()
        {
            _inputHandler.SetPlayerInputManager(playerInputManager);
            _audioManager.SetAudioPlayer(audioPlayer);
            // This compares scenes, so the menu is loaded only when this object's scene is active,
            // not when that scene was added next to another active scene.
            var isSceneActive = SceneManager.GetActiveScene() == gameObject.scene;
            if (isSceneActive)
            {
                SceneManager.LoadScene("MainMenu", LoadSceneMode.Additive);   
            }
            _lobbyClient.Init();
        }

        private void OnDestroy()
        {
            _lobbyClient.Stop();
        }
    }
}
