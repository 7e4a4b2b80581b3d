using System.Collections.Generic;
using System.Linq;
using InscryptionUICustomizer;
using UnityEngine;
using Xunit;

namespace UICustomizer.Tests
{
    public class BackdropAndOverrideTests
    {
        private static void Sprite(string path, int order)
        {
            ScannerTests.Add(null, path, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sortingOrder = order;
        }

        [Fact]
        public void Backdrop_ReservesTheParticleSlotBelowButtons_AndFitsA4By2_25ViewWithoutACamera()
        {
            string game = Play.NewGameFolder();
            Play.AddBackground(game, "a.png", Images.Png(40, 20, 1, 2, 3, 255));
            string output;
            Play.Start(game, out output, "scene Custom");
            Sprite("Screens/Backdrop", 9);
            Sprite("Screens/Button", 10);
            Play.Obj("Main Camera").GetComponent<Camera>().enabled = false;

            var cfg = new SceneConfig { scene = "Custom", background = "a.png", backgroundCover = false, backgroundParticles = true };
            var bg = SceneBackground.Ensure(cfg, new List<MenuTarget>());
            Assert.Equal(8, bg.GetComponent<SpriteRenderer>().sortingOrder);
            var dots = Play.Obj("UICustomizer_BackgroundParticles").GetComponentsInChildren<SpriteRenderer>();
            Assert.NotEmpty(dots);
            Assert.All(dots, d => Assert.Equal(9, d.sortingOrder));
            Assert.Equal(new Vector3(10f, 11.25f, 1f).ToString(), bg.transform.localScale.ToString());

            cfg.backgroundParticles = false;
            Assert.Same(bg, SceneBackground.Ensure(cfg, new List<MenuTarget>()));
            Assert.Equal(9, bg.GetComponent<SpriteRenderer>().sortingOrder);
        }

        [Fact]
        public void Override_ClampsAndFixesTheClickBoxInWorldUnits_AndResetPutsTheOriginalsBack()
        {
            string output;
            Play.Start(Play.NewGameFolder(), out output);
            var parent = new GameObject("P");
            parent.transform.localScale = new Vector3(2f, 2f, 2f);
            var go = ScannerTests.Add(parent.transform, "E", typeof(SpriteRenderer), typeof(BoxCollider2D));
            go.transform.localPosition = new Vector3(1f, 1f, 0f);
            go.GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f, 1f);
            var box = go.GetComponent<BoxCollider2D>();
            box.size = new Vector2(1f, 0.5f);
            var state = new ElementState
            {
                hasPos = true, px = 3f, py = 4f, hasScale = true, sx = 2f, sy = 2f, sz = 2f,
                hasTint = true, cr = 1f, cg = 0f, cb = 0f, ca = 1f, hasHitbox = true, hw = 20f, hh = 0f,
            };
            var o = go.AddComponent<UIOverride>();
            o.Init(new MenuTarget { transform = go.transform, key = "path:P/E", path = "P/E" }, state);
            Assert.Equal(new Vector2(10f, 0.025f).ToString(), box.size.ToString());
            Assert.Equal(new Vector3(3f, 4f, 0f).ToString(), go.transform.localPosition.ToString());

            // 2 world units over a world scale of 4 (2 on the element, 2 on its parent)
            state.hasFixedHitboxWidth = true;
            state.fixedHitboxWidth = 2f;
            EngineHost.RunFrame();
            Assert.Equal(0.5f, box.size.x);

            o.ResetToBase();
            EngineHost.RunFrame();
            Assert.Equal(new Vector3(1f, 1f, 0f).ToString(), go.transform.localPosition.ToString());
            Assert.Equal(Vector3.one.ToString(), go.transform.localScale.ToString());
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f).ToString(), go.GetComponent<SpriteRenderer>().color.ToString());
            Assert.Equal(new Vector2(1f, 0.5f).ToString(), box.size.ToString());
        }
    }
}
