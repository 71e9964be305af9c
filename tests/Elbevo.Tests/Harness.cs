using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elbevo.Tests
{
    /// <summary>
    /// Runs the example player in this process (one frame loop, so the tests take turns) and the
    /// server stand-in once for the whole run.
    /// </summary>
    public static class Harness
    {
        public const string Services = "http://127.0.0.1:5081/";
        public const int GamePort = 9061;
        private static bool s_serverStarted;

        public static void Boot(string scene, bool withServer = false)
        {
            if (withServer)
            {
                StartServer();
            }

            Example.Program.Start(scene, Services);
            Frames(2);
        }

        public static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                Player.Frame(1f / 60f);
            }
        }

        /// <summary>
        /// Runs frames in real time until the condition holds, for work that waits on the network.
        /// </summary>
        public static void Until(Func<bool> condition, string what, int seconds = 15)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
                Player.Frame(1f / 60f);
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// A typed command of the example, followed by one frame.
        /// </summary>
        public static void Do(string command)
        {
            Example.Program.Execute(command);
            Frames(1);
        }

        /// <summary>
        /// What `show` prints now.
        /// </summary>
        public static string Show() => Logged(Example.Screen.Show);

        /// <summary>
        /// What the action writes to standard output, where the log goes.
        /// </summary>
        public static string Logged(Action action)
        {
            var output = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(output);
            }

            return log.ToString();
        }

        /// <summary>
        /// A root object of the loaded scenes by name.
        /// </summary>
        public static GameObject Find(string name) =>
            Enumerable.Range(0, UnityEngine.SceneManagement.SceneManager.sceneCount)
                .SelectMany(i => UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects())
                .FirstOrDefault(o => o.name == name);

        private static void StartServer()
        {
            if (s_serverStarted)
            {
                return;
            }

            s_serverStarted = true;
            var entry = typeof(Server.Lobbies).Assembly.EntryPoint;
            var args = new[] { "--urls", Services.TrimEnd('/'), "--GameServer:Port", GamePort.ToString() };
            new Thread(() => entry.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
            using var http = new HttpClient();
            Until(() =>
            {
                try
                {
                    return http.GetAsync(Services + "lobby/list").Result.IsSuccessStatusCode;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }, "the server stand-in");
        }
    }
}
