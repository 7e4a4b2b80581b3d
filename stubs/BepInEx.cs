// Plain stand-in for BepInEx (BepInEx, BepInEx.Configuration, BepInEx.Logging), not BepInEx
// itself: the plug-in base class with its logger and config file, the folder paths, and a log
// source that prints to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    /// <summary>Gets a logger named after its BepInPlugin and a config file named after its GUID.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }

    public static class Paths
    {
        public static string GameRootPath { get; private set; } = Directory.GetCurrentDirectory();
        public static string BepInExRootPath { get { return Path.Combine(GameRootPath, "BepInEx"); } }
        public static string ConfigPath { get { return Path.Combine(BepInExRootPath, "config"); } }

        /// <summary>This stand-in's own: roots the paths at the game folder the host names.</summary>
        public static void SetGameRoot(string gameFolder) { GameRootPath = Path.GetFullPath(gameFolder); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value) { Value = value; }
        public T Value { get; set; }
    }

    /// <summary>
    /// A "[Section]" / "Key = Value" text file. Bind reads a value already there, else writes the
    /// default with its description.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;

        public ConfigFile(string configPath, bool saveOnInit) { path = configPath; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            string current = null;
            foreach (var raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) { current = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0 || current != section || line.Substring(0, eq).Trim() != key) continue;
                try { return new ConfigEntry<T>(Parse<T>(line.Substring(eq + 1).Trim())); }
                catch (Exception) { return new ConfigEntry<T>(defaultValue); }
            }
            int at = lines.FindIndex(l => l.Trim() == "[" + section + "]");
            var entry = new[] { "", "## " + description, "# Default value: " + defaultValue, key + " = " + defaultValue };
            if (at < 0) { lines.Add("[" + section + "]"); lines.AddRange(entry); }
            else lines.InsertRange(at + 1, entry);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return new ConfigEntry<T>(defaultValue);
        }

        private static T Parse<T>(string text)
        {
            if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), text, true);
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints "[Level  :Source] text" lines to standard output.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        private void Write(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data); }
    }
}
