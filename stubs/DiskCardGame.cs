// Plain stand-in for the card game's own classes (DiskCardGame), not the game: the menu classes
// the plug-in uses, each doing the plain thing its callers expect, and the two menu screens built
// in code with blank placeholder sprites.
using UnityEngine;
using UnityEngine.UI;

namespace DiskCardGame
{
    public enum MenuAction { Continue, NewGame, Options, Quit }

    /// <summary>Anything on a menu that takes clicks.</summary>
    public class MainInputInteractable : MonoBehaviour { }

    public class MenuCard : MainInputInteractable
    {
        public MenuAction MenuAction;
    }

    public class AscensionMenuInteractable : MainInputInteractable { }

    /// <summary>A menu element that rests at its start position unless it sits in a slot.</summary>
    public class SlottableUIElement : MainInputInteractable
    {
        public Vector2 StartPosition { get; private set; }
        public bool Slotted { get; set; }

        private void Awake() { StartPosition = transform.localPosition; }

        public void ReInitPosition(Vector2 position)
        {
            StartPosition = position;
            transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
        }

        private void Update()
        {
            if (!Slotted) transform.localPosition = new Vector3(StartPosition.x, StartPosition.y, transform.localPosition.z);
        }
    }

    /// <summary>Fades its sprite in and out every half second while blinking is on.</summary>
    public class AscensionMenuBlinkEffect : MonoBehaviour
    {
        private float timer;
        private bool dim;

        public bool BlinkingEnabled { get; private set; } = true;

        public void SetBlinkingEnabled(bool blinking)
        {
            BlinkingEnabled = blinking;
            if (!blinking && dim) Toggle();
        }

        private void Update()
        {
            if (!BlinkingEnabled) return;
            timer += Time.deltaTime;
            if (timer < 0.5f) return;
            timer = 0f;
            Toggle();
        }

        private void Toggle()
        {
            dim = !dim;
            var sr = GetComponent<SpriteRenderer>();
            Color c = sr.color;
            c.a = dim ? c.a * 0.25f : c.a * 4f;
            sr.color = c;
        }
    }

    /// <summary>The game's own pointer, drawn as a sprite in place of the system cursor.</summary>
    public class InteractionCursor : MonoBehaviour
    {
        private void OnEnable() { UnityEngine.Cursor.visible = false; }

        public void SetEnabled(bool on) { enabled = on; }
        public void SetHidden(bool hidden) { gameObject.SetActive(!hidden); }
    }

    /// <summary>Builds a scene by name: every scene gets the main camera, the two menu screens their menus.</summary>
    public static class MenuScenes
    {
        public static void Build(string sceneName)
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.transform.position = new Vector3(0f, 0f, -10f);
            var camera = cam.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 1.35f;
            if (sceneName == "Start") BuildStart();
            else if (sceneName == "Ascension_Configure") BuildAscensionConfigure();
        }

        private static void BuildStart()
        {
            var root = new GameObject("StartScreen").transform;
            Visual("Background", root, 0f, 0f, 480, 270, -10, new Color(0.25f, 0.22f, 0.2f));
            Visual("Title", root, 0f, 0.9f, 200, 45, 5, new Color(0.9f, 0.85f, 0.7f));
            var menu = new GameObject("StartMenu").transform;
            menu.SetParent(root, false);
            Card("MenuCard_Continue", menu, -1.2f, MenuAction.Continue);
            Card("MenuCard_NewGame", menu, -0.4f, MenuAction.NewGame);
            Card("MenuCard_Options", menu, 0.4f, MenuAction.Options);
            var quit = Visual("QuitButton", menu, 1.2f, -0.3f, 80, 30, 10, new Color(0.12f, 0.12f, 0.14f));
            quit.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.3f);
            quit.gameObject.AddComponent<SlottableUIElement>();
            Cursor();
        }

        private static void BuildAscensionConfigure()
        {
            var root = new GameObject("Screens").transform;
            Visual("Background_Fill", root, 0f, 0f, 480, 270, -5, new Color(0.1f, 0.12f, 0.1f));
            Visual("Header", root, 0f, 1.0f, 240, 40, 5, new Color(0.8f, 0.9f, 0.8f));
            var screen = new GameObject("ConfigScreen").transform;
            screen.SetParent(root, false);

            var challenge = Button("ChallengeButton", screen, -1.0f, 0.2f, 70, 70);
            Visual("Glow", challenge, 0f, 0f, 80, 80, 9, new Color(0.6f, 1f, 0.6f)).gameObject.AddComponent<AscensionMenuBlinkEffect>();

            var start = Button("StartRunButton", screen, 0f, -0.6f, 160, 40);
            var canvasGo = new GameObject("Canvas", typeof(RectTransform));
            var canvasRect = (RectTransform)canvasGo.transform;
            canvasRect.SetParent(start, false);
            canvasRect.sizeDelta = new Vector2(160f, 40f);
            canvasRect.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.sortingOrder = 12;
            var label = new GameObject("Label", typeof(RectTransform));
            label.transform.SetParent(canvasRect, false);
            ((RectTransform)label.transform).sizeDelta = new Vector2(150f, 30f);
            var text = label.AddComponent<Text>();
            text.text = "START";
            text.color = new Color(0.95f, 0.95f, 0.9f);

            Button("BackButton", screen, 1.0f, 0.2f, 70, 70);
            Cursor();
        }

        private static Transform Button(string name, Transform parent, float x, float y, int w, int h)
        {
            var t = Visual(name, parent, x, y, w, h, 10, new Color(0.85f, 0.85f, 0.8f));
            t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(w / 100f, h / 100f);
            t.gameObject.AddComponent<AscensionMenuInteractable>();
            return t;
        }

        private static void Card(string name, Transform parent, float x, MenuAction action)
        {
            var t = Visual(name, parent, x, -0.3f, 60, 90, 10, new Color(0.95f, 0.92f, 0.85f));
            t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.9f);
            t.gameObject.AddComponent<MenuCard>().MenuAction = action;
        }

        private static void Cursor()
        {
            var t = Visual("GameCursor", null, 0f, 0f, 16, 16, 100, Color.white);
            t.gameObject.AddComponent<InteractionCursor>();
        }

        /// <summary>A sprite of w x h blank pixels at 100 pixels per unit.</summary>
        private static Transform Visual(string name, Transform parent, float x, float y, int w, int h, int order, Color color)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = Sprite.Create(tex, new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 100f);
            sr.sortingOrder = order;
            sr.color = color;
            return go.transform;
        }
    }
}
