/*
 * Checks that an edit made in the editor survives a restart. One session of the example host moves
 * the NewGame menu card in Start and the BackButton in Ascension_Configure, then saves. A second
 * session, started fresh on the same game folder, must show both positions again, load the
 * background picture, and put the card back after another script moves it.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace UICustomizer.Tests
{
    public class HostTests
    {
        [Fact]
        public void SavedLayoutComesBack_AtTheNextStartAndSceneLoad_AndIsReassertedEveryFrame()
        {
            string game = Play.NewGameFolder();
            Play.AddBackground(game, "a.png", Images.Png(4, 2, 9, 9, 9, 255));
            string first;
            // The first session slides the card to X 1.5 and clicks 保存 in the Start scene, then
            // slides Y to 0.5 in Ascension_Configure; the checks on Start.json, Start.elements.txt
            // and BackButton below depend on this order.
            Play.Start(game, out first, "wait 1", "key F8", "frames 2", "click 下一个", "slide 位置 X 1.5", "click 保存", "show StartMenu", "key F8",
                "key F8", "type 编号 1", "click 选择", "key F8",
                "scene Ascension_Configure", "wait 1", "key F8", "slide 位置 Y 0.5", "key F8", "quit");
            Assert.Contains("界面自定义插件已加载。版本=v12 编辑键=F8", first);
            Assert.Contains("StartScreen/StartMenu/MenuCard_NewGame active=True pos=(1.5, -0.3, 0)", first);
            Assert.True(File.Exists(Path.Combine(Play.ScenesFolder(game), "Start.json")));
            Assert.Contains("card:NewGame\tStartScreen/StartMenu/MenuCard_NewGame\t1\t1.5\t", File.ReadAllText(Path.Combine(Play.ScenesFolder(game), "Start.elements.txt")));

            string second;
            // Play.Start drops the static config cache, so this host can only get the positions
            // from the files the first session wrote.
            var host = Play.Start(game, out second, "wait 5", "show StartMenu/MenuCard_NewGame");
            Assert.Contains("StartScreen/StartMenu/MenuCard_NewGame active=True pos=(1.5, -0.3, 0)", second);
            // The 4x2 PNG added above should come back as a sprite 4 pixels wide, so the
            // background is read from backgrounds/.
            Assert.Equal(4f, Play.Obj("UICustomizer_Background").GetComponent<SpriteRenderer>().sprite.rect.width);
            Play.Obj("MenuCard_NewGame").transform.localPosition = Vector3.zero; // as another script would
            // A single frame has to be enough for the host to write the saved position back over
            // the outside change.
            Play.Run(host, "frames 1");
            Assert.Equal(1.5, Play.Obj("MenuCard_NewGame").transform.localPosition.x, 4);

            Play.Run(host, "scene Ascension_Configure", "wait 1");
            Assert.Equal(0.5, Play.Obj("BackButton").transform.localPosition.y, 4);
        }
    }
}
