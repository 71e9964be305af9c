// The Unity player's part for the client scripts (Unity is not here): it registers the scenes as
// Unity would load them from files, builds the project container from RootInstaller, runs frames at
// about 60 a second and takes typed commands as its device and screen.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Elbevo.Services.Installers;
using Reflex.Core;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Elbevo.Example
{
    public static class Program
    {
        /// <summary>
        /// A triggered action, let go after the frame that saw it pressed.
        /// </summary>
        private static InputAction _released;

        public static int Main(string[] args)
        {
            // Both options fall back to their defaults when the flag is absent or is the last
            // argument, because Option returns null in either case.
            var scene = Option(args, "--scene") ?? "Boot";
            var services = Option(args, "--services") ?? "http://127.0.0.1:5080/";
            var commands = new BlockingCollection<string>();
            // Console.ReadLine blocks, so it runs on its own thread; typed lines wait in the
            // collection, and Run takes at most one per frame.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                // End of input becomes a quit command. A piped script therefore ends the player
                // after its earlier lines and waits have run in order.
                commands.Add("quit");
            }) { IsBackground = true }.Start();
            // Start runs first, so the first scene is loaded and the container built before any
            // frame.
            Start(scene, services);
            // Run returns only once Player.Quit is set, and Main then returns 0 in every case.
            Run(commands);
            return 0;
        }

        /// <summary>
        /// Builds the project container and registers the scenes, then loads the first scene.
        /// </summary>
        public static Container Start(string firstScene, string services)
        {
            Player.Init();
            var projectScope = Prefab.Create("ProjectScope");
            var installer = projectScope.AddComponent<RootInstaller>();
            // The address goes into RootInstaller's serialized field before InstallBindings reads
            // it, just as if the prefab had carried it.
            Scenes.Set(installer, "servicesAddress", services);
            var builder = new ContainerBuilder();
            installer.InstallBindings(builder);
            var container = builder.Build();
            // The handler is attached before the first LoadScene, so every scene loaded later, the
            // first one included, gets its roots injected from this one container.
            SceneManager.sceneLoaded += (loaded, _) =>
            {
                foreach (var root in loaded.GetRootGameObjects())
                {
                    GameObjectInjector.InjectRecursive(root, container);
                }
            };
            // Registration comes before LoadScene, which looks scenes up by name.
            Scenes.Register();
            SceneManager.LoadScene(firstScene, LoadSceneMode.Single);
            return container;
        }

        /// <summary>
        /// Runs frames in real time; each command takes one frame, `wait N` takes N.
        /// </summary>
        public static void Run(BlockingCollection<string> commands)
        {
            // Wall-clock time paces the loop. When the loop falls behind it stops sleeping and
            // runs frames back to back until it catches up.
            var clock = Stopwatch.StartNew();
            var frame = 0L;
            var waitFrames = 0;
            while (!Player.Quit)
            {
                // Each frame advances a fixed 1/60 second of game time, whatever real time has
                // passed.
                Player.Frame(1f / 60f);
                // An action triggered by the previous command is released only after one Frame has
                // run with it held. Clearing _released makes that release happen once.
                _released?.Simulate(0, 0);
                _released = null;
                frame++;
                // After `wait 30` is taken, the next 30 frames only count down, and the following
                // frame takes the next command.
                if (waitFrames > 0)
                {
                    waitFrames--;
                }
                else if (commands.TryTake(out var line))
                {
                    waitFrames = Execute(line);
                }

                // The target for frame n is n*1000/60 ms. At frame 120 the target is 2000 ms, so
                // with 1990 ms elapsed the loop sleeps 10 ms.
                var ahead = frame * 1000 / 60 - clock.ElapsedMilliseconds;
                if (ahead > 0)
                {
                    Thread.Sleep((int)ahead);
                }
            }
        }

        /// <summary>
        /// Carries out one typed command and returns how many more frames to wait.
        /// </summary>
        public static int Execute(string line)
        {
            // Repeated spaces are ignored. A blank line gives no words and returns 0 without being
            // echoed.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return 0;
            }

            Console.WriteLine("> " + line);
            try
            {
                switch (words[0])
                {
                    // Key names parse case-insensitively, so "space" and "Space" both give
                    // KeyCode.Space.
                    case "press":
                        Input.Press(Enum.Parse<KeyCode>(words[1], true));
                        break;
                    case "click":
                        // The optional third word picks among buttons that match the same name and
                        // defaults to the first.
                        Screen.Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 0);
                        break;
                    case "type":
                        // Words after the field name are rejoined with single spaces, so runs of
                        // spaces inside the text collapse.
                        Screen.Type(words[1], string.Join(' ', words.Skip(2)));
                        break;
                    case "hold":
                        // The second number defaults to 0. Run resets only triggered actions, so a
                        // held value stays until the next hold.
                        Action(words[1]).Simulate(Number(words[2]), words.Length > 3 ? Number(words[3]) : 0);
                        break;
                    case "trigger":
                        // Stored so that Run releases the action after the next frame.
                        _released = Action(words[1]);
                        _released.Simulate(1, 0);
                        break;
                    case "mouse":
                        // Invariant culture makes "12.5" parse the same way on any locale.
                        Mouse.current.position.Set(new Vector2(Number(words[1]), Number(words[2])));
                        break;
                    case "wait":
                        // Run stores this count in waitFrames. A zero or negative count waits no
                        // extra frames.
                        return int.Parse(words[1]);
                    case "show":
                        Screen.Show();
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        // An unknown command still uses up its frame.
                        Console.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException || e is System.Collections.Generic.KeyNotFoundException)
            {
                // Only these parse and lookup failures are reported. For example, "click" with no
                // name gives IndexOutOfRangeException here, while any other exception propagates
                // out of Run.
                Console.WriteLine($"cannot do '{line}': {e.Message}");
            }

            return 0;
        }

        private static InputAction Action(string name)
        {
            // Execute reports this when no PlayerInput exists yet.
            if (PlayerInput.all.Count == 0)
            {
                throw new InvalidOperationException("no player has joined");
            }

            // With several players, the last entry in PlayerInput.all is used.
            return PlayerInput.all[PlayerInput.all.Count - 1].actions[name];
        }

        /// <summary>
        /// Bad text throws FormatException, which Execute catches.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static string Option(string[] args, string name)
        {
            var index = Array.IndexOf(args, name);
            // Only the first occurrence of a flag counts, and its value is taken verbatim, even
            // when it begins with "--".
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
