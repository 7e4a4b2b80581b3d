using System.IO;
using InscryptionUICustomizer;
using Xunit;

namespace UICustomizer.Tests
{
    public class ConfigStoreTests
    {
        public ConfigStoreTests()
        {
            string output;
            Play.Start(Play.NewGameFolder(), out output);
        }

        [Fact]
        public void ElementsFile_RoundTripsEscapes_ReadsShorterOldLines_SkipsBrokenOnes()
        {
            var cfg = ConfigStore.Get("Rt");
            cfg.elements.Add(new ElementState { key = "a\tb\nc\\d\\t", path = "p\\q\tr\r", hasPos = true, px = 0.1f, py = -2.5f, hasFixedHitboxHeight = true, fixedHitboxHeight = 0.7f });
            ConfigStore.Save(cfg);
            File.AppendAllText(ConfigStore.ElementsFilePath("Rt"),
                "old\tp\t1\t0.5\t0.25\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1\t2\t3\t1\t-1\t-2\t1\t1\t1\n" +
                "short\tp\t1\t0.5\n");
            ConfigStore.Reload("Rt");

            var back = ConfigStore.Get("Rt").elements;
            Assert.Equal(2, back.Count);
            Assert.Equal("a\tb\nc\\d\\t", back[0].key);
            Assert.Equal("p\\q\tr\r", back[0].path);
            Assert.Equal(-2.5f, back[0].py);
            Assert.Equal(0.7f, back[0].fixedHitboxHeight);
            var old = back[1];
            Assert.Equal("old", old.key);
            Assert.True(old.hasPos && old.hasHitbox && old.hasBase);
            Assert.Equal(0.25f, old.py);
            Assert.Equal(3f, old.hh);
            Assert.Equal(-2f, old.bpy);
            Assert.False(old.hasFixedHitboxWidth);
            Assert.Equal(1f, old.fixedHitboxWidth);
        }

        [Fact]
        public void SceneFile_ZeroAlphaReadsAsOpaque_BrokenJsonGivesTheDefaults()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigStore.SceneFilePath("Al")));
            File.WriteAllText(ConfigStore.SceneFilePath("Al"), "{\"background\":\"x.png\",\"backgroundCover\":false,\"backgroundAlpha\":0}");
            File.WriteAllText(ConfigStore.SceneFilePath("Br"), "{ \"background\": \"x.png\", ");
            File.WriteAllText(ConfigStore.ElementsFilePath("Br"), "# uicustomizer-elements-1\nk\tp\t1\t1\t1\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1\t1\t0\t0\t0\t1\t1\t1\n");
            ConfigStore.Reload("Al");
            ConfigStore.Reload("Br");

            var al = ConfigStore.Get("Al");
            Assert.Equal("x.png", al.background);
            Assert.False(al.backgroundCover);
            Assert.Equal(1f, al.backgroundAlpha);
            var br = ConfigStore.Get("Br");
            Assert.Equal("", br.background);
            Assert.True(br.backgroundCover);
            Assert.Equal("Br", br.scene);
            Assert.Single(br.elements);
        }

        [Fact]
        public void ResetState_ClearsTheEdits_AndKeepsTheBase()
        {
            var s = new ElementState
            {
                hasPos = true, px = 1f, hasScale = true, sx = 2f, hasTint = true, cr = 0.2f, particles = true,
                hasHitbox = true, hw = 3f, hasFixedHitboxWidth = true, fixedHitboxWidth = 2f,
                hasBase = true, bpx = -1f, bsx = 0.5f,
            };
            ConfigStore.ResetState(s);
            Assert.False(s.hasPos || s.hasScale || s.hasTint || s.particles || s.hasHitbox || s.hasFixedHitboxWidth);
            Assert.Equal(1f, s.hw);
            Assert.Equal(1f, s.fixedHitboxWidth);
            Assert.Equal(1f, s.cr);
            Assert.True(s.hasBase);
            Assert.Equal(-1f, s.bpx);
            Assert.Equal(0.5f, s.bsx);
        }
    }
}
