/*
 * Loads the plugin as BepInEx would: the plugin component is added to a fresh game folder with the
 * Start scene open, then the test checks that the config folders exist and the toggle key is bound
 * and written back. The manager must still exist after a later scene load, and pressing the bound
 * key must open exactly one editor panel. The assembly attribute makes all tests in this assembly
 * run one at a time, since they share the host's engine state.
 */
using System;
using System.IO;
using BepInEx;
using InscryptionUICustomizer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UICustomizer.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// A config file that names F9 is kept, and when there is no file the default F8 is
        /// written.
        /// </summary>
        [Theory]
        [InlineData("[General]\nToggleKey = F9\n", KeyCode.F9)]
        [InlineData(null, KeyCode.F8)]
        public void Load_MakesFolders_BindsEditKey_AndStartsManagerThatOutlivesSceneLoads(string cfg, KeyCode expected)
        {
            // A unique temporary root keeps each case's config apart from earlier runs.
            string game = Path.Combine(Path.GetTempPath(), "uic-" + Guid.NewGuid().ToString("N"));
            string config = Path.Combine(game, "BepInEx", "config");
            if (cfg != null)
            {
                Directory.CreateDirectory(config);
                File.WriteAllText(Path.Combine(config, UICustomizerPlugin.Guid + ".cfg"), cfg);
            }
            // The engine is reset and the game root set before the plugin starts, so the plugin
            // sees this folder and a loaded Start scene.
            EngineHost.Reset();
            Paths.SetGameRoot(game);
            SceneManager.LoadScene("Start");
            new GameObject("BepInEx_Manager").AddComponent<UICustomizerPlugin>();

            Assert.True(Directory.Exists(Path.Combine(config, "UICustomizer", "backgrounds")));
            Assert.True(Directory.Exists(Path.Combine(config, "UICustomizer", "scenes")));
            Assert.Contains("ToggleKey = " + expected, File.ReadAllText(Path.Combine(config, UICustomizerPlugin.Guid + ".cfg")));
            SceneManager.LoadScene("Ascension_Configure");
            // One frame runs after the scene load, so a manager removed by the load would be gone
            // by then.
            EngineHost.RunFrame();
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<UICustomizerManager>());

            // The bound key is held for one frame, which is enough for the panel to open.
            EngineHost.SetKey(expected, true);
            EngineHost.RunFrame();
            Assert.Single(Resources.FindObjectsOfTypeAll<UIEditorPanel>());
        }
    }
}
