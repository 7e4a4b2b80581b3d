// The example host: it stands in for the game and for BepInEx's loader. It roots BepInEx's paths
// at a game folder, loads the game's Start screen, adds the plug-in's BepInPlugin class to a new
// GameObject as BepInEx does, then runs frames at 60 per second on the stand-ins and reads one
// player command a line from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            if (args.Length < 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- GAME_FOLDER");
                return 2;
            }
            new GameHost(args[0]).Run(Console.In);
            return 0;
        }
    }

    public sealed class GameHost
    {
        public GameHost(string gameFolder)
        {
            Directory.CreateDirectory(gameFolder);
            EngineHost.Reset();
            EngineHost.PointerOverUI = false;
            Paths.SetGameRoot(gameFolder);
            SceneManager.LoadScene("Start");
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            Assembly plugin = Assembly.Load("UICustomizer");
            foreach (var type in plugin.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                manager.AddComponent(type);
        }

        /// <summary>Runs the commands until "quit" or the end of input; either way the game quits.</summary>
        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
                if (!Execute(line)) return;
            EngineHost.SendQuit();
        }

        /// <summary>Echoes and runs one command; false after "quit".</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            Console.WriteLine("> " + line);
            int space = line.IndexOf(' ');
            string cmd = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try { return Run(cmd, rest); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("bad arguments: " + line);
                return true;
            }
        }

        private bool Run(string cmd, string rest)
        {
            switch (cmd)
            {
                case "frames": EngineHost.RunFrames(int.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "wait": EngineHost.RunSeconds(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "key":
                    if (!Key(rest, true)) break;
                    Key(rest, false);
                    break;
                case "hold": Key(rest, true); break;
                case "release": Key(rest, false); break;
                case "mouse":
                    var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    EngineHost.SetMousePosition(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                    EngineHost.RunFrame();
                    break;
                case "down": EngineHost.SetMouseButton(true); EngineHost.RunFrame(); break;
                case "up": EngineHost.SetMouseButton(false); EngineHost.RunFrame(); break;
                case "wheel": EngineHost.Scroll(float.Parse(rest, CultureInfo.InvariantCulture)); EngineHost.RunFrame(); break;
                case "click": Click(rest); break;
                case "slide": Slide(rest); break;
                case "type": Type(rest); break;
                case "scene": SceneManager.LoadScene(rest); EngineHost.RunFrame(); break;
                case "focus": EngineHost.SendFocus(rest != "off"); EngineHost.RunFrame(); break;
                case "pause": EngineHost.SendPause(true); EngineHost.RunFrame(); break;
                case "quit": EngineHost.SendQuit(); return false;
                case "show": Show(rest); break;
                case "gui": foreach (var d in EngineHost.GuiDraws) Console.WriteLine(d); break;
                default: Console.WriteLine("unknown command: " + cmd); break;
            }
            return true;
        }

        private static bool Key(string name, bool down)
        {
            KeyCode key;
            if (!Enum.TryParse(name, true, out key))
            {
                Console.WriteLine("unknown key: " + name);
                return false;
            }
            EngineHost.SetKey(key, down);
            EngineHost.RunFrame();
            return true;
        }

        private static void Click(string label)
        {
            var buttons = Resources.FindObjectsOfTypeAll<Button>().Where(b => b.gameObject.activeInHierarchy).ToList();
            Button button = Find(buttons, b => b.GetComponentInChildren<Text>()?.text, label);
            if (button == null) { Console.WriteLine("no button labelled " + label); return; }
            if (!button.interactable) { Console.WriteLine("button " + label + " is not interactable"); return; }
            button.onClick.Invoke();
            EngineHost.RunFrame();
        }

        private static void Slide(string args)
        {
            int cut = args.LastIndexOf(' ');
            var slider = cut < 0 ? null : RowControl<Slider>(args.Substring(0, cut));
            if (slider == null) { Console.WriteLine("no slider labelled " + args); return; }
            if (!slider.interactable) { Console.WriteLine("slider is not interactable"); return; }
            slider.value = float.Parse(args.Substring(cut + 1), CultureInfo.InvariantCulture);
            EngineHost.RunFrame();
        }

        /// <summary>Focuses the field, types the text a character at a time, then presses Enter.</summary>
        private static void Type(string args)
        {
            int cut = args.IndexOf(' ');
            string label = cut < 0 ? args : args.Substring(0, cut);
            string text = cut < 0 ? "" : args.Substring(cut + 1);
            var field = RowControl<InputField>(label);
            if (field == null) { Console.WriteLine("no field labelled " + label); return; }
            EventSystem.current?.SetSelectedGameObject(field.gameObject);
            field.text = "";
            for (int i = 1; i <= text.Length; i++) field.text = text.Substring(0, i);
            EngineHost.RunFrame();
            EventSystem.current?.SetSelectedGameObject(null);
            field.onEndEdit.Invoke(field.text);
            EngineHost.RunFrame();
        }

        /// <summary>The control of type T in the panel row whose label matches.</summary>
        private static T RowControl<T>(string label) where T : Component
        {
            var rows = Resources.FindObjectsOfTypeAll<Text>()
                .Where(t => t.gameObject.activeInHierarchy && t.transform.parent != null && t.transform.parent.GetComponentInChildren<T>() != null)
                .ToList();
            var text = Find(rows, t => t.text, label);
            return text == null ? null : text.transform.parent.GetComponentInChildren<T>();
        }

        /// <summary>The first item whose label equals, else starts with, else contains the wanted text.</summary>
        private static T Find<T>(System.Collections.Generic.List<T> items, Func<T, string> labelOf, string wanted) where T : class
        {
            Func<string, bool>[] tests = { l => l == wanted, l => l.StartsWith(wanted, StringComparison.Ordinal), l => l.Contains(wanted) };
            foreach (var test in tests)
            {
                var hit = items.FirstOrDefault(i => labelOf(i) != null && test(labelOf(i).Trim()));
                if (hit != null) return hit;
            }
            return null;
        }

        private static void Show(string filter)
        {
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                string path = PathOf(go.transform);
                if (!path.Contains(filter)) continue;
                var sb = new StringBuilder(path);
                sb.Append(" active=").Append(go.activeInHierarchy).Append(" pos=").Append(go.transform.localPosition).Append(" scale=").Append(go.transform.localScale);
                foreach (var c in go.GetComponents<Component>())
                {
                    if (c is Transform) continue;
                    sb.Append(" | ").Append(c.GetType().Name);
                    if (c is SpriteRenderer sr)
                    {
                        if (sr.sprite != null) sb.Append(" sprite=").Append(sr.sprite.rect.width).Append('x').Append(sr.sprite.rect.height).Append(Texture(sr.sprite.texture));
                        string layer = SortingLayer.layers.FirstOrDefault(l => l.id == sr.sortingLayerID).name;
                        sb.Append(" color=").Append(sr.color).Append(" layer=").Append(layer).Append(" order=").Append(sr.sortingOrder).Append(" enabled=").Append(sr.enabled);
                    }
                    else if (c is BoxCollider2D box) sb.Append(" size=").Append(box.size).Append(" offset=").Append(box.offset).Append(" enabled=").Append(box.enabled);
                    else if (c is Text text) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append("\" color=").Append(text.color);
                    else if (c is Slider slider) sb.Append(" value=").Append(slider.value.ToString("0.###", CultureInfo.InvariantCulture));
                    else if (c is InputField field) sb.Append(" text=\"").Append(field.text).Append('"');
                    else if (c is Behaviour b) sb.Append(" enabled=").Append(b.enabled);
                }
                Console.WriteLine(sb);
            }
        }

        private static string Texture(Texture2D tex)
        {
            if (tex == null) return "";
            return " texture=" + tex.width + "x" + tex.height + " centre=" + tex.GetPixel(tex.width / 2, tex.height / 2);
        }

        private static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }
    }
}
