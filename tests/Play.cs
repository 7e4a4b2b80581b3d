using System;
using System.IO;
using Example;

namespace UICustomizer.Tests
{
    /// <summary>Runs the example host as a player does, in a new game folder, and returns what it printed.</summary>
    internal static class Play
    {
        public static string NewGameFolder()
        {
            return Path.Combine(Path.GetTempPath(), "uic-" + Guid.NewGuid().ToString("N"));
        }

        public static string ScenesFolder(string game) { return Path.Combine(game, "BepInEx", "config", "UICustomizer", "scenes"); }

        /// <summary>Starts the game on the folder and plays the commands; the host stays running for more.</summary>
        public static GameHost Start(string game, out string output, params string[] commands)
        {
            var writer = new StringWriter();
            var old = Console.Out;
            Console.SetOut(writer);
            try
            {
                var host = new GameHost(game);
                foreach (var c in commands) host.Execute(c);
                output = writer.ToString();
                return host;
            }
            finally { Console.SetOut(old); }
        }

        public static string Run(GameHost host, params string[] commands)
        {
            var writer = new StringWriter();
            var old = Console.Out;
            Console.SetOut(writer);
            try { foreach (var c in commands) host.Execute(c); }
            finally { Console.SetOut(old); }
            return writer.ToString();
        }
    }
}
