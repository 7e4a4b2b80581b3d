using System.IO;
using Xunit;

namespace UICustomizer.Tests
{
    public class HostTests
    {
        [Fact]
        public void SavedLayoutComesBack_AtTheNextStart()
        {
            string game = Play.NewGameFolder();
            string first;
            Play.Start(game, out first, "wait 1", "key F8", "frames 2", "click 下一个", "slide 位置 X 1.5", "click 保存", "key F8", "quit");
            Assert.Contains("界面自定义插件已加载。版本=v12 编辑键=F8", first);
            Assert.True(File.Exists(Path.Combine(Play.ScenesFolder(game), "Start.json")));
            Assert.Contains("card:NewGame\tStartScreen/StartMenu/MenuCard_NewGame\t1\t1.5\t", File.ReadAllText(Path.Combine(Play.ScenesFolder(game), "Start.elements.txt")));

            string second;
            Play.Start(game, out second, "wait 5", "show StartMenu/MenuCard_NewGame", "quit");
            Assert.Contains("StartScreen/StartMenu/MenuCard_NewGame active=True pos=(1.5, -0.3, 0)", second);
        }
    }
}
