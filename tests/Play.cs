using System;
using System.IO;
using System.Linq;
using Example;
using InscryptionUICustomizer;
using UnityEngine;
using UnityEngine.UI;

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
        public static string BackgroundsFolder(string game) { return Path.Combine(game, "BepInEx", "config", "UICustomizer", "backgrounds"); }

        /// <summary>Puts a picture into the game folder's backgrounds/, as a player copies one in.</summary>
        public static void AddBackground(string game, string file, byte[] data)
        {
            Directory.CreateDirectory(BackgroundsFolder(game));
            File.WriteAllBytes(Path.Combine(BackgroundsFolder(game), file), data);
        }

        /// <summary>Starts a new game and opens the editor; the cache of an earlier test's game is dropped.</summary>
        public static GameHost Editing(string game, params string[] commands)
        {
            string output;
            var host = Start(game, out output, "wait 1", "key F8");
            Run(host, commands);
            return host;
        }

        /// <summary>The live object with this name, outside the editor panel.</summary>
        public static GameObject Obj(string name)
        {
            return Resources.FindObjectsOfTypeAll<GameObject>().Single(g => g.name == name && g.transform.root.name != "UICustomizer_EditorCanvas");
        }

        /// <summary>Every text the editor panel shows, one string.</summary>
        public static string PanelText()
        {
            return string.Join("\n", Resources.FindObjectsOfTypeAll<Text>().Where(t => t.gameObject.activeInHierarchy && t.transform.root.name == "UICustomizer_EditorCanvas").Select(t => t.text));
        }

        /// <summary>
        /// Starts the game on the folder and plays the commands; the host stays running for more.
        /// The config cache is static, so it is dropped as a new game process would start without it.
        /// </summary>
        public static GameHost Start(string game, out string output, params string[] commands)
        {
            var writer = new StringWriter();
            var old = Console.Out;
            Console.SetOut(writer);
            try
            {
                var host = new GameHost(game);
                ConfigStore.Reload("Start");
                ConfigStore.Reload("Ascension_Configure");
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
