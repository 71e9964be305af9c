/*
 * Drives a UI Toolkit document. Awake finds panels, buttons and two list views by name, turns five
 * button clicks into UnityEvents for other components, and binds each list view to an internal
 * list. Callers toggle panels through the Show methods. They refill the lists through SetLobbyList
 * and UpdateCurrentLobby, which clear and copy the data and then call Rebuild so the views re-read
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elbevo.Services.Models;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace Elbevo.UI.Screens
{
    public class ScreenManager : MonoBehaviour
    {
        /// <summary>
        /// Lobby browser rows as (lobby id, lobby) pairs. This list is the lobbiesList itemsSource,
        /// so bindItem reads it by row index.
        /// </summary>
        private readonly List<(Guid, LobbyDto)> _lobbyData = new();
        /// <summary>
        /// Players shown in the current-lobby panel, and the itemsSource of currentLobbyList.
        /// </summary>
        private readonly List<PlayerDto> _currentLobbyPlayers = new();
        
        private VisualElement _root;
        private VisualElement _loadingScreen;
        private VisualElement _mainMenu;
        private VisualElement _currentLobby;
        private VisualElement _lobbies;
        private VisualElement _settingsPanel;
        private VisualElement _unsavedChangesPanel;
        private VisualElement _confirmExitPanel;
        private ListView _lobbiesList;
        private ListView _currentLobbyList;

        private Button _lobbyListButton;
        private Button _hostButton;
        private Button _settingsButton;
        private Button _exitButton;
        private Button _closeLobbiesButton;
        private Button _refreshLobbiesButton;
        private Button _leaveCurrentLobbyButton;
        private Button _startGameButton;
        
        /// <summary>
        /// Raised by the private click handlers below, so listeners can react to buttons without
        /// holding references to UI elements.
        /// </summary>
        [SerializeField] public UnityEvent onCloseLobbies;
        [SerializeField] public UnityEvent onLobbiesClicked;
        [SerializeField] public UnityEvent onHostClicked;
        /// <summary>
        /// Carries the Guid key of the lobby row whose Join button was pressed.
        /// </summary>
        [SerializeField] public UnityEvent<Guid> onJoinClicked;
        [SerializeField] public UnityEvent onLeaveCurrentLobbyClicked;
        [SerializeField] public UnityEvent onStartGameClicked;

        /// <summary>
        /// Flex shows a panel; None hides it and also removes it from layout.
        /// </summary>
        public void ShowLoadingScreen(bool value) => _loadingScreen.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        public void ShowMainMenu(bool value) => _mainMenu.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;

        public void ShowUI(bool b)
        {
            // StyleKeyword.Initial resets display to its default instead of forcing Flex, so
            // showing the root restores its original layout.
            _root.style.display = b ? StyleKeyword.Initial : DisplayStyle.None;
        }

        /// <summary>
        /// Host shows and focuses the start button. Join hides it and focuses the leave button.
        /// HostStarted hides both. None hides the whole panel but leaves the button styles as the
        /// last case set them.
        /// </summary>
        public void ShowCurrentLobby(CurrentLobbyConfig value)
        {
            switch (value)
            {
                case CurrentLobbyConfig.None:
                    _currentLobby.style.display = DisplayStyle.None;
                    break;
                case CurrentLobbyConfig.Host:
                    _currentLobby.style.display = DisplayStyle.Flex;
                    _startGameButton.style.display = StyleKeyword.Initial;
                    _startGameButton.Focus();
                    break;
                case CurrentLobbyConfig.Join:
                    _currentLobby.style.display = DisplayStyle.Flex;
                    _startGameButton.style.display = DisplayStyle.None;
                    _leaveCurrentLobbyButton.Focus();
                    break;
                case CurrentLobbyConfig.HostStarted:
                    _currentLobby.style.display = DisplayStyle.Flex;
                    _startGameButton.style.display = DisplayStyle.None;
                    _leaveCurrentLobbyButton.style.display = DisplayStyle.None;
                    break;
                default:
                    // Reached only by enum values outside the four named cases, for example an
                    // integer cast to CurrentLobbyConfig.
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }

        public void ShowLobbies(bool value)
        {
            _lobbies.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        }

        public void ShowSettingsPanel(bool value) => _settingsPanel.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        public void ShowUnsavedChangesPanel(bool value) => _unsavedChangesPanel.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        public void ShowConfirmExitPanel(bool value) => _confirmExitPanel.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;

        private void Awake()
        {
            // Needs a UIDocument on the same GameObject. Q returns the first descendant with the
            // given name, or null, and a null button would throw at the subscriptions below.
            _root = GetComponent<UIDocument>().rootVisualElement;
            _loadingScreen = _root.Q<VisualElement>("loadingScreen");
            _mainMenu = _root.Q<VisualElement>("mainMenu");
            _currentLobby = _root.Q<VisualElement>("currentLobby");
            _lobbies = _root.Q<VisualElement>("lobbies");
            _settingsPanel = _root.Q<VisualElement>("settingsPanel");
            _unsavedChangesPanel = _root.Q<VisualElement>("unsavedChangesPanel");
            _confirmExitPanel = _root.Q<VisualElement>("confirmExitPanel");
            _closeLobbiesButton = _root.Q<Button>("closeLobbiesButton");
            _refreshLobbiesButton = _root.Q<Button>("refreshLobbiesButton");
            _leaveCurrentLobbyButton = _root.Q<Button>("leaveCurrentLobbyButton");
            _startGameButton = _root.Q<Button>("startGameButton");
            
            _lobbiesList = _root.Q<ListView>("lobbiesList");
            _currentLobbyList = _root.Q<ListView>("currentLobbyList");
            
            _lobbyListButton = _root.Q<Button>("lobbyListButton");
            _hostButton = _root.Q<Button>("hostButton");
            _settingsButton = _root.Q<Button>("settingsButton");
            _exitButton = _root.Q<Button>("exitButton");
            _closeLobbiesButton = _root.Q<Button>("closeLobbiesButton");
            
            // Only these five buttons get handlers, and OnDestroy removes the same five.
            _hostButton.clicked += OnHostClicked;
            _lobbyListButton.clicked += OnLobbyListButtonClicked;
            _closeLobbiesButton.clicked += OnCloseLobbiesButtonClicked;
            _leaveCurrentLobbyButton.clicked += OnLeaveCurrentLobbyClicked;
            _startGameButton.clicked += OnStartGameButtonClicked;
            
            // The views keep these list references. Later Clear and Add calls on the same lists,
            // followed by Rebuild, refresh the views without reassigning itemsSource.
            _lobbiesList.itemsSource = _lobbyData;
            _currentLobbyList.itemsSource = _currentLobbyPlayers;

            // Template the ListView uses to create and recycle rows: a horizontal row with the
            // host label pushed to the left edge and a Join button to the right.
            _lobbiesList.makeItem = () =>
            {
                var containerElement = new VisualElement()
                {
                    style =
                    {
                        display = DisplayStyle.Flex,
                        flexDirection = FlexDirection.Row,
                        justifyContent = Justify.SpaceBetween
                    }
                };
                containerElement.Add(new Label());
                containerElement.Add(new Button { text = "Join" });
                return containerElement;
            };
            
            _lobbiesList.bindItem = (item, index) =>
            {
                // The id is read at bind time, so the click closure keeps this row's lobby even if
                // _lobbyData is refilled before the click.
                var lobbyId = _lobbyData[index].Item1;
                var lobbyDto = _lobbyData[index].Item2;
                var hostLabel = item.Q<Label>();
                var joinButton = item.Q<Button>();
                // Names longer than 10 characters are cut to their first 10. For example, host
                // "LongHostName12" with NumPlayers 2 shows "LongHostNa (2/4)". The 4 is fixed
                // text, and a null HostName would throw here.
                var hostName = lobbyDto.HostName.Length > 10 ? lobbyDto.HostName.Substring(0, 10) : lobbyDto.HostName;
                hostLabel.text = hostName + $" ({lobbyDto.NumPlayers}/4)";
                // A new Clickable drops the handler of a recycled row's earlier binding.
                joinButton.clickable = new Clickable(() =>
                {
                    onJoinClicked?.Invoke(lobbyId);
                });

                // Runs whenever row 0 is bound, which includes each Rebuild with at least one
                // lobby, so focus lands on the first Join button.
                if (index == 0)
                {
                    joinButton.Focus();
                }
            };

            // Player rows are a bare container holding a single label.
            _currentLobbyList.makeItem = () =>
            {
                var containerElement = new VisualElement();
                containerElement.Add(new Label());
                return containerElement;
            };
            
            _currentLobbyList.bindItem = (item, index) =>
            {
                var playerDto = _currentLobbyPlayers[index];
                var label = item.Q<Label>();
                // Uses the same 10-character cap as the lobby rows, so "PlayerNumberOne" shows as
                // "PlayerNumb".
                label.text = playerDto.PlayerName.Length > 10 ? playerDto.PlayerName.Substring(0, 10) : playerDto.PlayerName;
            };
        }

        /// <summary>
        /// The null checks keep teardown from throwing if Awake stopped before every button was
        /// assigned.
        /// </summary>
        private void OnDestroy()
        {
            if (_lobbyListButton != null) _lobbyListButton.clicked -= OnLobbyListButtonClicked;
            if (_hostButton != null) _hostButton.clicked -= OnHostClicked;
            if (_closeLobbiesButton != null) _closeLobbiesButton.clicked -= OnCloseLobbiesButtonClicked;
            if (_leaveCurrentLobbyButton != null) _leaveCurrentLobbyButton.clicked -= OnLeaveCurrentLobbyClicked;
            if (_startGameButton != null) _startGameButton.clicked -= OnStartGameButtonClicked;
        }

        private void OnStartGameButtonClicked()
        {
            onStartGameClicked?.Invoke();
        }

        /// <summary>
        /// Listeners run first, and then focus moves to the host button so navigation returns to
        /// the main menu.
        /// </summary>
        private void OnLeaveCurrentLobbyClicked()
        {
            onLeaveCurrentLobbyClicked?.Invoke();
            _hostButton.Focus();
        }

        private void OnCloseLobbiesButtonClicked()
        {
          onCloseLobbies?.Invoke();
        }

        private void OnLobbyListButtonClicked()
        {
            onLobbiesClicked?.Invoke();
        }

        private void OnHostClicked()
        {
            onHostClicked?.Invoke();
        }
        
        /// <summary>
        /// Clears first, so a null dto or null Lobbies leaves the browser empty; UIManager passes
        /// null to blank the list while a fetch is awaited. Rows follow the dictionary's
        /// enumeration order.
        /// </summary>
        public void SetLobbyList(LobbyListDto lobbyData)
        {
            _lobbyData.Clear();
            lobbyData?.Lobbies?.ToList().ForEach(x => _lobbyData.Add((x.Key, x.Value)));
            _lobbiesList.Rebuild();
        }

        /// <summary>
        /// Null lobbyState or null Players empties the panel. AddRange copies the elements, so the
        /// caller's list is not kept.
        /// </summary>
        public void UpdateCurrentLobby(LobbyStateDto lobbyState)
        {
            _currentLobbyPlayers.Clear();
            _currentLobbyPlayers.AddRange(lobbyState?.Players ?? new List<PlayerDto>());
            _currentLobbyList.Rebuild();
        }
    }
}
