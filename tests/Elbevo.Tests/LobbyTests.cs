using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Elbevo.Services.Implementations.Local;
using Elbevo.Services.Models;
using Xunit;

namespace Elbevo.Tests
{
    /// <summary>
    /// The menu as the program joins it (UIManager, ScreenManager, LobbyClient) against the lobby
    /// service stand-in, with a second player that is a bare LobbyClient.
    /// </summary>
    public class LobbyTests
    {
        /// <summary>
        /// The prompt's text input shows up only once the services answer, and the space press then
        /// leads to the main menu.
        /// </summary>
        private static void BootToMainMenu()
        {
            Harness.Boot("Boot", withServer: true);
            Harness.Until(() => Harness.Show().Contains("control: text inputText"), "the services");
            Harness.Do("press space");
            Harness.Until(() => Harness.Show().Contains("ui: mainMenu"), "the main menu");
        }

        /// <summary>
        /// Another player, with the lobby states its hub pushes.
        /// </summary>
        private sealed class Other
        {
            public readonly LobbyClient Client;
            /// <summary>
            /// A thread-safe queue, because the hub callbacks fill it while the test thread takes
            /// from it. Each entry pairs a kind label with the pushed state.
            /// </summary>
            public readonly BlockingCollection<(string, LobbyStateDto)> Pushed = new();

            public Other()
            {
                var platform = new LocalPlatformApiClient();
                // The hub sits under the services URL, and the same platform client is shared with
                // the ApiClient.
                Client = new LobbyClient(Harness.Services + "hub/game", platform, new ApiClient(Harness.Services, platform));
                Client.OnLobbyCreated += s => Pushed.Add(("created", s));
                Client.OnPlayerJoined += s => Pushed.Add(("joined", s));
                Client.OnPlayerLeft += s => Pushed.Add(("left", s));
                // Construction blocks until the client is initialised, so callers can use it at
                // once.
                Run(Client.Init);
            }

            public string Name { get; private set; }

            /// <summary>
            /// Task.Run starts the async call on the thread pool and Result blocks the test thread
            /// until it finishes; the overload below does the same with Wait.
            /// </summary>
            public T Run<T>(Func<Task<T>> call) => Task.Run(call).Result;

            public void Run(Func<Task> call) => Task.Run(call).Wait();

            /// <summary>
            /// Takes pushes in arrival order and drops those of other kinds; for example, with
            /// [joined, left] queued, Next("left") discards joined. Each take waits up to 10 s and
            /// fails with "no &lt;kind&gt;" if nothing comes.
            /// </summary>
            public LobbyStateDto Next(string kind)
            {
                (string, LobbyStateDto) push;
                do
                {
                    Assert.True(Pushed.TryTake(out push, TimeSpan.FromSeconds(10)), "no " + kind);
                }
                while (push.Item1 != kind);

                return push.Item2;
            }

            /// <summary>
            /// Hosts a lobby and waits for it to be created.
            /// </summary>
            public void Host()
            {
                Run(Client.CreateLobby);
                // The host name from the created push is what RowOf later searches the list for.
                Name = Next("created").HostName;
            }
        }

        private static Other HostingOther()
        {
            var other = new Other();
            other.Host();
            return other;
        }

        /// <summary>
        /// From the main menu, opens the lobby list and waits for the other's lobby in it.
        /// </summary>
        private static void ListLobbyOf(Other other)
        {
            // Each call boots a fresh main menu first.
            BootToMainMenu();
            Harness.Do("click lobbyListButton");
            // RowOf returns -1 until the row appears, so this waits for the list to load.
            Harness.Until(() => RowOf(other.Name) >= 0, "the lobby list");
        }

        private static void JoinLobbyOf(Other other)
        {
            ListLobbyOf(other);
            // The Join command takes the row index within the lobby list.
            Harness.Do("click Join " + RowOf(other.Name));
            // A second entry in the current lobby means the joiner is listed next to the host.
            Harness.Until(() => Harness.Show().Contains("currentLobbyList[1]"), "the joined lobby");
        }

        /// <summary>
        /// Finds a row by the first ten characters of the host name followed by " (1/4)", so only
        /// lobbies with one of four players match. The name needs at least ten characters or
        /// Substring throws. A row no longer matches once someone has joined.
        /// </summary>
        private static int RowOf(string name)
        {
            var rows = Harness.Show().Split('\n').Where(l => l.Contains("lobbiesList[")).ToList();
            return rows.FindIndex(r => r.Contains(": " + name.Substring(0, 10) + " (1/4)"));
        }

        [Fact]
        public void BootShowsLoadingThenPromptThenMainMenu()
        {
            // Without the services the loading screen stays.
            Example.Program.Start("Boot", "http://127.0.0.1:5999/");
            // Thirty frames pointed at a port with no service leave the loading screen up and no
            // prompt.
            Harness.Frames(30);
            Assert.Contains("ui: loadingScreen", Harness.Show());
            Assert.DoesNotContain("control: text inputText", Harness.Show());

            // A proper boot then shows the prompt without the loading screen, and the space press
            // swaps the prompt for the main menu.
            Harness.Boot("Boot", withServer: true);
            Harness.Until(() => Harness.Show().Contains("control: text inputText"), "the prompt");
            Assert.DoesNotContain("ui: loadingScreen", Harness.Show());
            Assert.DoesNotContain("ui: mainMenu", Harness.Show());
            Harness.Do("press space");
            Harness.Until(() => Harness.Show().Contains("ui: mainMenu"), "the main menu");
            Assert.DoesNotContain("control: text inputText", Harness.Show());
        }

        [Fact]
        public void HostingShowsTheLobbyPanelWithItsHost()
        {
            BootToMainMenu();
            Harness.Do("click hostButton");
            // The host appears as the first row of its own lobby.
            Harness.Until(() => Harness.Show().Contains("currentLobbyList[0]: Player "), "the lobby");
            var show = Harness.Show();
            // Only the host gets the start button; the leave button is there too.
            Assert.Contains("ui: startGameButton", show);
            Assert.Contains("ui: leaveCurrentLobbyButton", show);
        }

        [Fact]
        public void LobbyListShowsOpenLobbiesAndCloses()
        {
            ListLobbyOf(HostingOther());
            Assert.Contains("[Join]", Harness.Show());
            Harness.Do("click closeLobbiesButton");
            Assert.DoesNotContain("ui: lobbies", Harness.Show());
        }

        [Fact]
        public void JoiningShowsTheLobbyToBoth()
        {
            var other = HostingOther();
            JoinLobbyOf(other);
            var show = Harness.Show();
            // The joiner gets no start button, and the list closes once the lobby opens.
            Assert.DoesNotContain("ui: startGameButton", show);
            Assert.DoesNotContain("ui: lobbies", show);
            // The host's hub pushes a joined state that lists both players.
            Assert.Equal(2, other.Next("joined").Players.Count);
        }

        [Fact]
        public void JoiningALobbyThatIsGoneKeepsTheListOpen()
        {
            var gone = HostingOther();
            ListLobbyOf(gone);
            // The row stays from before the lobby went; joining it fails.
            gone.Run(gone.Client.LeaveLobby);
            Harness.Do("click Join " + RowOf(gone.Name));
            // The failed join gets sixty frames to come back, and the list must still be open with
            // no lobby panel.
            Harness.Frames(60);
            var show = Harness.Show();
            Assert.Contains("ui: lobbies", show);
            Assert.DoesNotContain("ui: currentLobby", show);
        }

        [Fact]
        public void LeavingClosesThePanelAndTellsTheOthers()
        {
            var other = HostingOther();
            JoinLobbyOf(other);
            Harness.Do("click leaveCurrentLobbyButton");
            Harness.Until(() => !Harness.Show().Contains("ui: currentLobby"), "the panel to close");
            // The host's left push lists only the host again.
            Assert.Single(other.Next("left").Players);
        }

        [Fact]
        public void StartingFromTheLobbyLoadsTheGameScene()
        {
            BootToMainMenu();
            Harness.Do("click hostButton");
            Harness.Until(() => Harness.Show().Contains("currentLobbyList[0]: Player "), "the lobby");
            // The host's name is read as the text after ": " on the first lobby row.
            var hostName = Harness.Show().Split('\n').First(l => l.Contains("currentLobbyList[0]: ")).Split(": ")[1].Trim();
            var other = new Other();
            var lobbies = other.Run(other.Client.GetLobbyList).Lobbies;
            // The lobby is matched by a prefix of the host name, so the name as shown is enough to
            // find it.
            var lobbyId = lobbies.First(l => l.Value.HostName.StartsWith(hostName)).Key;
            // Here the bare client joins the program's lobby, the reverse of the other tests.
            other.Run(() => other.Client.JoinLobby(lobbyId));
            Harness.Until(() => Harness.Show().Contains("currentLobbyList[1]"), "the joiner");

            Harness.Do("click startGameButton");
            // The trailing newline pins the loaded scenes to exactly Boot and GameScene, with Boot
            // kept loaded.
            Harness.Until(() => Harness.Show().Contains("scenes: Boot, GameScene\n"), "the game scene");
            // The start button appears after the game server's hello, as the wait label names.
            Harness.Until(() => Harness.Show().Contains("control: button startButton"), "hello from the game server");
        }
    }
}
