/*
 * Checks which scene objects TargetScanner.Scan offers for editing and in what order. Each test
 * loads a scene through the host and then adds objects with Add to the live hierarchy, so every
 * expectation mixes the scene's own objects with the added ones. Keys has the form card:Action for
 * menu cards, path:scene-path for other buttons and visual:scene-path for plain visual groups.
 */
using System;
using System.Linq;
using DiskCardGame;
using InscryptionUICustomizer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace UICustomizer.Tests
{
    public class ScannerTests
    {
        /// <summary>Adds the path below parent (made as needed) and puts the components on its last object.</summary>
        internal static GameObject Add(Transform parent, string path, params Type[] components)
        {
            // Each name in the path reuses a child of that name or creates one, so later calls can
            // extend a branch that already exists.
            foreach (var name in path.Split('/'))
            {
                Transform next = null;
                // With a null parent nothing is searched, so the first name always creates a new
                // root; the three Pause paths give three separate Pause roots.
                if (parent != null) foreach (Transform c in parent) if (c.name == name) next = c;
                if (next == null)
                {
                    next = new GameObject(name).transform;
                    // SetParent with false keeps the new object's local values, and a null parent
                    // leaves it at the scene root.
                    next.SetParent(parent, false);
                }
                parent = next;
            }
            foreach (var t in components) parent.gameObject.AddComponent(t);
            return parent.gameObject;
        }

        private static string[] Keys() { return TargetScanner.Scan().Select(t => t.key).ToArray(); }

        [Fact]
        public void Start_KeepsTheMainMenu_CardsByAction_OutermostTitlesOutsideInteractables_SortedByLabel()
        {
            string output;
            // Starting without the editor gives a bare Start scene to add to.
            Play.Start(Play.NewGameFolder(), out output);
            var root = Play.Obj("StartScreen").transform;
            var menu = Play.Obj("StartMenu").transform;
            // These buttons and the one under Elsewhere do not appear in the expected keys, so
            // interactables under these UI groups or outside StartMenu are left out.
            Add(menu, "OptionsUI/Button", typeof(MainInputInteractable));
            Add(menu, "CollectionUI/Button", typeof(MainInputInteractable));
            Add(menu, "DeckBuildingUI/Button", typeof(MainInputInteractable));
            Add(root, "Elsewhere/Button", typeof(MainInputInteractable));
            // A second card with the Continue action does not add a key: cards are keyed by
            // action.
            Add(menu, "MenuCard_Again", typeof(MenuCard)).GetComponent<MenuCard>().MenuAction = MenuAction.Continue;
            // Only the outermost object of a title branch is listed, as
            // visual:StartScreen/TitleGroup, and not its SubTitle child.
            Add(root, "TitleGroup/SubTitle");
            // A label inside the quit button is not listed as a visual of its own.
            Add(menu, "QuitButton/Label");
            // Inactive objects are skipped.
            Add(root, "Footer").SetActive(false);

            Assert.Equal(new[]
            {
                "card:Continue", "card:NewGame", "card:Options", "path:StartScreen/StartMenu/QuitButton",
                "visual:StartScreen/Title", "visual:StartScreen/TitleGroup",
            }, Keys());
            // The first entry still shows the scene's own Continue card, so the added card with
            // the same action does not replace it.
            Assert.Equal("MenuCard_Continue [Continue]", TargetScanner.Scan()[0].display);
        }

        [Fact]
        public void Ascension_KeepsItsInteractablesUnderScreens_OtherScenesKeepMenuButtons()
        {
            string output;
            Play.Start(Play.NewGameFolder(), out output, "scene Ascension_Configure");
            // In this scene a plain interactable under a screen is not listed, and an ascension
            // interactable outside Screens is not listed either.
            Add(Play.Obj("ConfigScreen").transform, "Plain", typeof(MainInputInteractable));
            Add(null, "Loose", typeof(AscensionMenuInteractable));
            Assert.Equal(new[]
            {
                "path:Screens/ConfigScreen/BackButton", "path:Screens/ConfigScreen/ChallengeButton",
                "path:Screens/ConfigScreen/StartRunButton", "visual:Screens/Header",
            }, Keys());

            // In the Map scene only the Resume button under MenuButtons is kept among the pause
            // buttons, the board's Slot and the inactive card are dropped, and the root Header is
            // not offered as a visual.
            SceneManager.LoadScene("Map");
            Add(null, "Pause/MenuButtons/Resume", typeof(MainInputInteractable));
            Add(null, "Pause/MenuOptions/Back", typeof(MainInputInteractable));
            Add(null, "Pause/MenuCollection/Open", typeof(MainInputInteractable));
            Add(null, "Board/Slot", typeof(MainInputInteractable));
            Add(null, "Board/Card", typeof(MenuCard)).GetComponent<MenuCard>().MenuAction = MenuAction.NewGame;
            Add(null, "Board/Asc", typeof(AscensionMenuInteractable));
            Add(null, "Board/Hidden", typeof(MenuCard)).SetActive(false);
            Add(null, "Header");
            // The order puts path:Board/Asc before card:NewGame, so it does not follow the keys'
            // own text.
            Assert.Equal(new[] { "path:Board/Asc", "card:NewGame", "path:Pause/MenuButtons/Resume" }, Keys());
        }
    }
}
