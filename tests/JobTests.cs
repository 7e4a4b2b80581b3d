/*
 * Each test plays one editor feature through the example host: Play.Editing starts a fresh game
 * folder, waits a second, presses F8 and then feeds text commands (keys, mouse moves, clicks on
 * panel labels, slider and text-field values, waits, scene loads). The checks then read the live
 * scene objects through Play.Obj, the editor's visible text through Play.PanelText, and the files
 * the editor writes. The pixel figures follow from a view 4.8 by 2.7 units drawn at 1920 by 1080,
 * so 400 pixels make one unit, with pixel 960 at x 0 and pixel 540 at y 0.
 */
using System.IO;
using System.Linq;
using DiskCardGame;
using InscryptionUICustomizer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace UICustomizer.Tests
{
    /// <summary>One test a job of ../shared/JOBS.md (jobs 1 and 2 are in LoadTests and HostTests), played through the host.</summary>
    public class JobTests
    {
        /// <summary>
        /// Play.Obj uses Single, so these helpers throw when the name is missing or occurs more
        /// than once outside the editor canvas.
        /// </summary>
        private static Transform T(string name) { return Play.Obj(name).transform; }
        private static SpriteRenderer Sprite(string name) { return Play.Obj(name).GetComponent<SpriteRenderer>(); }

        /// <summary>
        /// Each channel is compared to three decimals, so products such as 0.85 × 0.5 pass despite
        /// float rounding.
        /// </summary>
        private static void AssertColor(float r, float g, float b, float a, Color c)
        {
            Assert.Equal(r, c.r, 3); Assert.Equal(g, c.g, 3); Assert.Equal(b, c.b, 3); Assert.Equal(a, c.a, 3);
        }

        [Fact]
        public void EditMode_OpensOnTheFirstElement_AndEscapeOrASceneChangeLeavesIt()
        {
            string game = Play.NewGameFolder();
            var host = Play.Editing(game);
            // While editing, the game's cursor object is hidden and its InteractionCursor
            // disabled, and the system pointer is shown; Escape reverses all three.
            var cursor = Play.Obj("GameCursor");
            Assert.False(cursor.activeSelf);
            Assert.False(cursor.GetComponent<InteractionCursor>().enabled);
            Assert.True(UnityEngine.Cursor.visible);
            // The first of the Start scene's five targets is preselected, and the panel shows its
            // display name above its scene path.
            Assert.Contains("MenuCard_Continue [Continue]\nStartScreen/StartMenu/MenuCard_Continue", Play.PanelText());
            Assert.Contains("1 / 5", Play.PanelText());

            Play.Run(host, "key Escape");
            Assert.Empty(Resources.FindObjectsOfTypeAll<UIEditorPanel>());
            Assert.True(cursor.activeSelf);
            Assert.True(cursor.GetComponent<InteractionCursor>().enabled);
            Assert.False(UnityEngine.Cursor.visible);
            // Leaving edit mode writes the scene's element file even though nothing was changed.
            Assert.True(File.Exists(Path.Combine(Play.ScenesFolder(game), "Start.elements.txt")));

            // A scene load while the panel is open closes it.
            Play.Run(host, "key F8", "scene Ascension_Configure");
            Assert.Empty(Resources.FindObjectsOfTypeAll<UIEditorPanel>());
            // In a Map scene with no added objects, the scanner finds no targets, so F8 opens the
            // panel with only its message.
            Play.Run(host, "scene Map", "key F8");
            Assert.Contains("当前场景没有找到可编辑的菜单按钮", Play.PanelText());
        }

        [Fact]
        public void Select_StepsWrapping_AndAClickPicksTheTopMostElementUnderThePointer()
        {
            // Stepping back from 1 of 5 wraps to 5, the Title, and stepping forward from 5 wraps
            // to 1.
            var host = Play.Editing(Play.NewGameFolder(), "click ◀");
            Assert.Contains("[界面] Title\nStartScreen/Title", Play.PanelText());
            Assert.Contains("5 / 5", Play.PanelText());
            Play.Run(host, "click 下一个");
            Assert.Contains("1 / 5", Play.PanelText());

            // The quit button (order 10) is put over the title (order 5); a click there picks it.
            Play.Run(host, "click 下一个", "click 下一个", "click 下一个", "slide 位置 X 0", "slide 位置 Y 0.9", "click 下一个");
            // Three steps from 1 reach the quit button at 4, which the sliders move to (0, 0.9);
            // one more step selects the Title at 5 before the click.
            Assert.Contains("5 / 5", Play.PanelText());
            // Pixel (960, 900) is x 960/400 − 2.4 = 0 and y 900/400 − 1.35 = 0.9, over both the
            // moved button and the Title; the higher sorting order wins, so the selection jumps
            // back to 4.
            Play.Run(host, "mouse 960 900", "down", "up");
            Assert.Contains("QuitButton\nStartScreen/StartMenu/QuitButton", Play.PanelText());
            Assert.Contains("4 / 5", Play.PanelText());
        }

        [Fact]
        public void Move_ByDragArrowKeysAndSliders()
        {
            // 100 pixels are 0.25 units: the view is 4.8 units over 1920 pixels.
            var host = Play.Editing(Play.NewGameFolder(), "mouse 800 420", "down", "mouse 900 420", "up");
            // The press at pixel 800 is x −0.4 on the card, so dragging 100 pixels right moves it
            // by 0.25 to −0.15.
            Assert.Equal(-0.15, T("MenuCard_NewGame").localPosition.x, 3);
            // A plain arrow key steps 0.01 (x −0.15 to −0.14), and Shift+arrow steps 0.1 (y −0.3
            // to −0.2).
            Play.Run(host, "key RightArrow", "hold LeftShift", "key UpArrow", "release LeftShift");
            Assert.Equal(-0.14, T("MenuCard_NewGame").localPosition.x, 3);
            Assert.Equal(-0.2, T("MenuCard_NewGame").localPosition.y, 3);
            // The slider sets an absolute position, not an offset.
            Play.Run(host, "slide 位置 Y 0.25");
            Assert.Equal(0.25, T("MenuCard_NewGame").localPosition.y, 3);
        }

        [Fact]
        public void Scale_BySlidersWheelAndPageKeys()
        {
            // The overall slider sets every axis to 2, and the X and Y sliders then overwrite
            // their own axes, so only z keeps 2.
            var host = Play.Editing(Play.NewGameFolder(), "slide 整体缩放 2", "slide 左右 X 0.5", "slide 上下 Y 1.5");
            Assert.Equal(new Vector3(0.5f, 1.5f, 2f).ToString(), T("MenuCard_Continue").localScale.ToString());
            Play.Run(host, "hold LeftControl", "wheel 1");
            // Ctrl+wheel gives 0.54 on every axis, which is the x scale 0.5 × 1.08.
            Assert.Equal(new Vector3(0.54f, 0.54f, 0.54f).ToString(), T("MenuCard_Continue").localScale.ToString());
            Play.Run(host, "hold LeftShift", "wheel -1", "release LeftShift", "hold LeftAlt", "wheel 1", "release LeftAlt", "release LeftControl");
            // Shift turns a wheel step into an x-only change (0.54 × 0.92 = 0.4968), and Alt into
            // a y-only change (0.54 × 1.08 = 0.5832).
            Assert.Equal(0.4968, T("MenuCard_Continue").localScale.x, 4);
            Assert.Equal(0.5832, T("MenuCard_Continue").localScale.y, 4);
            Play.Run(host, "key PageUp");
            // After PageUp the y scale is 0.4968 × 1.05 = 0.52164, so it is computed from the x
            // scale, not from the previous y of 0.5832.
            Assert.Equal(0.52164, T("MenuCard_Continue").localScale.y, 4);
        }

        [Fact]
        public void ClickBox_BySlidersFixedSizesEdgeDragAndText()
        {
            var host = Play.Editing(Play.NewGameFolder(), "slide 宽度 × 0.5", "slide 高度 × 2");
            var box = Play.Obj("MenuCard_Continue").GetComponent<BoxCollider2D>();
            // The multipliers turn the card's box of 0.6 × 0.9 into 0.3 × 1.8.
            Assert.Equal(new Vector2(0.3f, 1.8f).ToString(), box.size.ToString());
            Play.Run(host, "type 固定宽度 1.2");
            Assert.Equal(1.2, box.size.x, 4);
            Assert.Contains("当前点击范围：宽 1.20 × 高 1.80", Play.PanelText());
            // Non-numeric input shows the panel's number hint and leaves the box as it was.
            Play.Run(host, "type 固定宽度 abc");
            Assert.Contains("请输入数字，例如 2.0", Play.PanelText());
            Assert.Equal(1.2, box.size.x, 4);

            // The right edge is at x -0.6, pixel 720; dragged 40 pixels (0.1 units) out, both sides grow.
            Play.Run(host, "mouse 720 420", "down", "mouse 760 420", "up");
            // Growing 0.1 on each side gives 1.2 + 0.2 = 1.4.
            Assert.Equal(1.4, box.size.x, 3);
            // The spaces are tolerated, and the result 0.3 is 0.5 times the box's original width
            // of 0.6, not a fixed width of 0.5.
            UICustomizerManager.Instance.SetSelectedHitboxWidthText(" 0.5 ");
            Assert.Equal(0.3, box.size.x, 4);
        }

        [Fact]
        public void Tint_DarkTakesTheColour_BrightIsMultiplied_TextTakesIt_BlinkStops()
        {
            // Two steps back from 1 select the quit button at 4, whose dark sprite takes the red
            // preset as it stands.
            var host = Play.Editing(Play.NewGameFolder(), "click ◀", "click ◀", "click 红");
            AssertColor(1f, 0.2f, 0.2f, 1f, Sprite("QuitButton").color);
            Play.Run(host, "click 原色");
            // The original-colour button restores the sprite's own dark colour.
            AssertColor(0.12f, 0.12f, 0.14f, 1f, Sprite("QuitButton").color);
            Play.Run(host, "click 下一个", "slide 绿 G 0.5", "slide 透明 A 0.5");
            // One step forward selects the bright Title. Its colour is multiplied: green 0.425 is
            // the slider's 0.5 times a base green of 0.85, and alpha is set to 0.5.
            AssertColor(0.9f, 0.425f, 0.7f, 0.5f, Sprite("Title").color);

            // Waiting one second lets the new scene settle before the editor opens, and one step
            // selects the challenge button, the second target in that scene's order.
            Play.Run(host, "scene Ascension_Configure", "wait 1", "key F8", "click 下一个", "click 紫");
            AssertColor(0.68f, 0.2975f, 0.8f, 1f, Sprite("ChallengeButton").color);
            // Tinting a button that has a blink effect switches the blinking off; otherwise the
            // blink could overwrite the chosen colour.
            Assert.False(Play.Obj("Glow").GetComponent<AscensionMenuBlinkEffect>().BlinkingEnabled);
            Play.Run(host, "click 下一个", "click 蓝");
            // A Text label takes the preset exactly, without multiplication.
            AssertColor(0.25f, 0.5f, 1f, 1f, Play.Obj("Label").GetComponent<Text>().color);
        }

        [Fact]
        public void Sparkles_DriftOverTheSelection_AndGoWhenToggledOff()
        {
            var host = Play.Editing(Play.NewGameFolder(), "click 粒子效果");
            Assert.Contains("粒子效果：开", Play.PanelText());
            var dots = Play.Obj("UICustomizer_ParticleEffect").GetComponentsInChildren<SpriteRenderer>(true);
            // The sparkle object is parented to the selected card, so it follows the card.
            Assert.Same(T("MenuCard_Continue"), Play.Obj("UICustomizer_ParticleEffect").transform.parent);
            Assert.InRange(dots.Length, 16, 48);
            // The dots use sorting order 20, above the buttons' order 10.
            Assert.All(dots, d => Assert.Equal(20, d.sortingOrder));
            var before = dots.Select(d => d.transform.localPosition.y).ToArray();
            var alphaBefore = dots.Select(d => d.color.a).ToArray();
            Play.Run(host, "wait 0.5");
            // After half a second, more than half of the dots have risen and more than half have
            // changed alpha, so they move and fade rather than stand still.
            Assert.True(dots.Where((d, i) => d.transform.localPosition.y > before[i]).Count() > dots.Length / 2);
            Assert.True(dots.Where((d, i) => d.color.a != alphaBefore[i]).Count() > dots.Length / 2);

            Play.Run(host, "click 粒子效果");
            // Toggling off destroys every WorldParticleEffect, not only hidden ones.
            Assert.Empty(Resources.FindObjectsOfTypeAll<WorldParticleEffect>());
        }

        [Fact]
        public void Backdrop_PickedByNumber_CycledFittedFadedHiddenAndCleared()
        {
            string game = Play.NewGameFolder();
            // The two pictures differ in size (40 × 20 and 10 × 10) and in colour, so the later
            // checks can tell them apart.
            Play.AddBackground(game, "a.png", Images.Png(40, 20, 200, 10, 10, 255));
            Play.AddBackground(game, "b.png", Images.Png(10, 10, 10, 200, 10, 255));
            var host = Play.Editing(game, "type 编号 3", "click 选择");
            // With two pictures, 3 is out of range, so the range message appears and nothing is
            // chosen.
            Assert.Contains("请输入 1 到 2 之间的编号", Play.PanelText());
            Play.Run(host, "type 编号 1", "click 选择");

            var sr = Sprite("UICustomizer_Background");
            Assert.Equal(new Vector2(40f, 20f).ToString(), sr.sprite.rect.size.ToString());
            AssertColor(200 / 255f, 10 / 255f, 10 / 255f, 1f, sr.sprite.texture.GetPixel(20, 10));
            // The view is 4.8 x 2.7; the 0.4 x 0.2 sprite covers it, or is stretched to it.
            Assert.Equal(new Vector3(13.5f, 13.5f, 1f).ToString(), T("UICustomizer_Background").localScale.ToString());
            Assert.InRange(sr.sortingOrder, -9, 4); // above the game's backdrop (-10), below the title (5) and buttons (10)
            Play.Run(host, "click 显示方式");
            // In the other display mode each axis is scaled on its own, to 12 and 13.5.
            Assert.Equal(new Vector3(12f, 13.5f, 1f).ToString(), T("UICustomizer_Background").localScale.ToString());
            Play.Run(host, "slide 背景透明 0.4");
            Assert.Equal(0.4, sr.color.a, 4);

            // Next and previous cycle through the backgrounds folder; the width tells which
            // picture is shown.
            Play.Run(host, "click 下一张");
            Assert.Equal(10f, sr.sprite.rect.width);
            Play.Run(host, "click 上一张");
            Assert.Equal(40f, sr.sprite.rect.width);
            // The background toggle disables the renderer but keeps its sprite, so switching it on
            // again shows the same picture.
            Play.Run(host, "click 背景图");
            Assert.False(sr.enabled);
            Play.Run(host, "click 背景图", "click 背景粒子");
            Assert.True(sr.enabled);
            Assert.NotEmpty(Play.Obj("UICustomizer_BackgroundParticles").GetComponentsInChildren<SpriteRenderer>());
            // Run returns what the host printed, and the host logs the URL it was asked to open.
            Assert.Contains("[OpenURL] file:///" + Play.BackgroundsFolder(game), Play.Run(host, "click 打开背景文件夹"));
            // Clearing removes the sprite and also the background particles.
            Play.Run(host, "click 清除");
            Assert.Null(sr.sprite);
            Assert.Empty(Resources.FindObjectsOfTypeAll<WorldParticleEffect>());
        }

        [Fact]
        public void AnimatedBackdrop_ShowsTheGifUprightAndAdvancesAfterTheFrameDelay()
        {
            string game = Play.NewGameFolder();
            byte[] palette = { 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255 };
            // Each frame shows for 10 centiseconds, that is 0.1 seconds.
            var first = new Images.GifFrame { W = 2, H = 2, DelayCs = 10, Indices = new byte[] { 0, 0, 1, 1 } };
            var second = new Images.GifFrame { W = 2, H = 2, DelayCs = 10, Indices = new byte[] { 2, 2, 2, 2 } };
            Play.AddBackground(game, "anim.gif", Images.Gif(2, 2, palette, first, second));
            var host = Play.Editing(game, "type 编号 1", "click 选择");

            var tex = Sprite("UICustomizer_Background").sprite.texture;
            // Texture rows count from the bottom, so y 1 is the top row, and the first frame's top
            // two indices show red.
            AssertColor(1f, 0f, 0f, 1f, tex.GetPixel(0, 1)); // the GIF's top row is the texture's top row
            AssertColor(0f, 1f, 0f, 1f, tex.GetPixel(0, 0));
            // At 0.05 seconds the first frame is still shown; at 0.11 seconds in total the
            // 0.1-second delay has passed and the second frame, all blue, is shown.
            Play.Run(host, "wait 0.05");
            AssertColor(1f, 0f, 0f, 1f, tex.GetPixel(0, 1));
            Play.Run(host, "wait 0.06");
            AssertColor(0f, 0f, 1f, 1f, tex.GetPixel(0, 1));
        }

        [Fact]
        public void Save_Debounced_OnFocusLoss_Reload_RefreshAndReset()
        {
            string game = Play.NewGameFolder();
            string elements = Path.Combine(Play.ScenesFolder(game), "Start.elements.txt");
            var host = Play.Editing(game, "slide 位置 X 1");
            // Saving is debounced, so the slider change has not reached the file yet.
            Assert.False(File.Exists(elements));
            Play.Run(host, "wait 0.4");
            // After 0.4 seconds the line is written as tab-separated fields: key, path, a 1, x 1,
            // then y −0.3.
            Assert.Contains("card:Continue\tStartScreen/StartMenu/MenuCard_Continue\t1\t1\t-0.3\t", File.ReadAllText(elements));
            Play.Run(host, "slide 位置 X 2", "click 保存");
            // The save button writes at once, without waiting for the debounce.
            Assert.Contains("card:Continue\tStartScreen/StartMenu/MenuCard_Continue\t1\t2\t", File.ReadAllText(elements));
            Play.Run(host, "slide 位置 X 0.5", "click 放弃重载");
            // Discard-and-reload returns to the saved x of 2 and throws away the unsaved 0.5.
            Assert.Equal(2, T("MenuCard_Continue").localPosition.x, 4);
            Play.Run(host, "slide 位置 X 0.7", "focus off");
            // Loss of focus saves the pending 0.7.
            Assert.Contains("\t1\t0.7\t", File.ReadAllText(elements));

            Play.Run(host, "click 下一个", "slide 位置 Y 0.5", "click 刷新列表");
            // Refreshing the list keeps the selection on the same target, 2 of 5.
            Assert.Contains("2 / 5", Play.PanelText());
            Play.Run(host, "click 重置选中");
            // Resetting the selected card returns NewGame's y to −0.3.
            Assert.Equal(-0.3, T("MenuCard_NewGame").localPosition.y, 4);
            Play.Run(host, "slide 整体缩放 3", "click 重置全部按钮");
            // Resetting all buttons undoes the earlier moves and scaling, and the saved line's
            // flag field becomes 0.
            Assert.Equal(-1.2, T("MenuCard_Continue").localPosition.x, 4);
            Assert.Equal(1, T("MenuCard_NewGame").localScale.x, 4);
            Assert.Contains("card:Continue\tStartScreen/StartMenu/MenuCard_Continue\t0\t", File.ReadAllText(elements));
            Play.Run(host, "click ◀", "slide 位置 X 0.9", "click 放弃重载"); // the saved state has no position now
            // Reloading after the reset keeps the card at −1.2, because the saved line no longer
            // holds a position.
            Assert.Equal(-1.2, T("MenuCard_Continue").localPosition.x, 4);
            // Every save adds a line naming the scene to debug.log in the config folder.
            Assert.Contains("SAVE scene=Start", File.ReadAllText(Path.Combine(game, "BepInEx", "config", "UICustomizer", "debug.log")));
        }

        [Fact]
        public void Outlines_DrawTheSelectionInYellowAndItsClickBoxInCyanWithFourHandles()
        {
            var host = Play.Editing(Play.NewGameFolder());
            var draws = EngineHost.GuiDraws;
            // The selection's name label is drawn in yellow, so its blue channel is below 0.5.
            Assert.Contains(draws, d => d.text == "MenuCard_Continue [Continue]" && d.color.b < 0.5f);
            var cyan = draws.Where(d => d.text == null && d.color.r < 0.5f).ToList();
            // The cyan draws are four edge lines of the click box and four 9 × 9 edge handles.
            Assert.Equal(8, cyan.Count);
            Assert.Equal(4, cyan.Count(d => d.rect.width == 9f && d.rect.height == 9f));
            // The card's click box spans x -1.5 .. -0.9, pixels 360 .. 600.
            Assert.Equal(360f, cyan.Min(d => d.rect.x + (d.rect.width == 9f ? 4.5f : 0f)));
            // The selection's outline is four yellow lines.
            Assert.Equal(4, draws.Count(d => d.text == null && d.color.b < 0.5f));
            Play.Run(host, "key F8");
            // Closing with F8 stops all editor drawing on the next GUI pass.
            Assert.Empty(EngineHost.GuiDraws);
        }
    }
}
