// Plain stand-in for Unity's runtime services (UnityEngine), not Unity itself: time, input,
// screen, camera, sprites, textures, colliders, IMGUI, JSON and resources. No rendering and no
// physics simulation: values are kept, and what the plug-in reads back is computed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StbImageSharp;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            // deltaTime always equals unscaledDeltaTime and time equals unscaledTime, as there is
            // no time scale here.
            deltaTime = unscaledDeltaTime = dt;
            time += dt;
            unscaledTime += dt;
        }

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; frameCount = 0; }
    }

    /// <summary>Input as the host sets it; the Down/Up edges last one frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Released = new HashSet<KeyCode>();
        private static bool mouseHeld, mousePressed, mouseReleased;

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }

        public static bool GetKey(KeyCode key) { return Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return Pressed.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return Released.Contains(key); }
        /// <summary>
        /// Only button 0 is tracked, and any other button reads as never held, unlike Unity, which
        /// reports every mouse button.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mousePressed; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseReleased; }

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down && Held.Add(key)) Pressed.Add(key);
            if (!down && Held.Remove(key)) Released.Add(key);
        }

        internal static void SetMouseButton(bool down)
        {
            if (down && !mouseHeld) mousePressed = true;
            if (!down && mouseHeld) mouseReleased = true;
            mouseHeld = down;
        }

        internal static void EndFrame()
        {
            Pressed.Clear();
            Released.Clear();
            mousePressed = mouseReleased = false;
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            Held.Clear();
            mouseHeld = false;
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080 size, unlike Unity, which reports the real window; the camera maths
        /// below depend on it.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// Prints the URL to the console instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return EngineHost.Live<T>().ToArray(); }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Makes a new empty object named after the path on each call, instead of returning
            // Unity's shared built-in asset.
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = path;
            return o;
        }
    }

    /// <summary>Public fields only, as Unity's serializer does; handed on to Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new PublicFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, Settings); }

        private class PublicFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Private fields marked SerializeField are left out here, though Unity's
                // serializer writes them.
                return objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
            }
        }
    }

    public enum EventType { MouseDown, MouseUp, Layout = 8, Repaint = 7 }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
    }

    public class GUIStyleState { public Color textColor { get; set; } }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    /// <summary>Records what is drawn into EngineHost.GuiDraws instead of drawing it.</summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawTexture(Rect position, Texture image) { EngineHost.GuiDraws.Add(new GuiDraw { rect = position, color = color }); }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            EngineHost.GuiDraws.Add(new GuiDraw { rect = position, color = style != null ? style.normal.textColor : color, text = text ?? "" });
        }
    }

    public class Font : Object
    {
        /// <summary>
        /// The size is ignored and no font is loaded; the name is the first entry, or empty for an
        /// empty array.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) { return new Font { name = fontnames.FirstOrDefault() ?? "" }; }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    /// <summary>Keeps its pixels row by row from the bottom, as Unity does.</summary>
    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// Format and mipChain are ignored; pixels are always kept as Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Resize(width, height); }

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color32[w * h];
        }

        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        /// <summary>
        /// Coordinates are not clamped or repeated by wrapMode as in Unity: an x past the width
        /// reads from another row, and anything outside the array throws.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public void Apply() { }
    }

    /// <summary>Decodes PNG and JPG with StbImageSharp.</summary>
    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch { return false; }
            if (img == null || img.Width <= 0 || img.Height <= 0) return false;
            tex.Resize(img.Width, img.Height);
            var px = new Color32[img.Width * img.Height];
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int i = ((img.Height - 1 - y) * img.Width + x) * 4;
                    px[y * img.Width + x] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
                }
            tex.SetPixels32(px);
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        private Vector2 pivotNormalized;

        /// <summary>rect / pixelsPerUnit, placed around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                return new Bounds(new Vector3((0.5f - pivotNormalized.x) * size.x, (0.5f - pivotNormalized.y) * size.y, 0f), size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            // extrude and meshType are ignored.
            return new Sprite { texture = texture, rect = rect, pivotNormalized = pivot, pixelsPerUnit = pixelsPerUnit };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight);
        }
    }

    public struct SortingLayer
    {
        public int id { get; private set; }
        public string name { get; private set; }

        /// <summary>The game's layers in draw order; ids don't follow that order.</summary>
        public static SortingLayer[] layers
        {
            get
            {
                // A fixed list of three layers, where Unity returns the layers set in the project.
                return new[]
                {
                    new SortingLayer { id = 0, name = "Default" },
                    new SortingLayer { id = 1402913077, name = "Interface" },
                    new SortingLayer { id = 275613029, name = "Overlay" },
                };
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        /// <summary>The sprite's bounds through the transform.</summary>
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds b = sprite.bounds;
                Vector3 s = transform.lossyScale;
                // The size ignores rotation, so a rotated sprite keeps its unrotated extent, where
                // Unity's bounds enclose the rotated shape.
                return new Bounds(transform.TransformPoint(b.center), new Vector3(Math.Abs(b.size.x * s.x), Math.Abs(b.size.y * s.y), 0f));
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.TransformPoint(offset), Vector3.zero); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0f));
            }
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Does nothing; collider bounds here are computed from the transform whenever read.
        /// </summary>
        public static void SyncTransforms() { }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }

    /// <summary>An orthographic camera looking along +z, projected for real.</summary>
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public float aspect { get { return Screen.width / (float)Screen.height; } }

        public static Camera main { get { return allCameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera"); } }
        public static Camera[] allCameras { get { return EngineHost.Live<Camera>().Where(c => c.isActiveAndEnabled).ToArray(); } }

        private float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            // The camera's rotation is not applied, since the offset is taken on the world axes,
            // unlike Unity, which projects through the camera's orientation.
            Vector3 d = p - transform.position;
            float half = HalfHeight(d.z);
            return new Vector3((d.x / (half * aspect) + 1f) * 0.5f * Screen.width, (d.y / half + 1f) * 0.5f * Screen.height, d.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float half = HalfHeight(p.z);
            float x = (p.x / Screen.width * 2f - 1f) * half * aspect;
            float y = (p.y / Screen.height * 2f - 1f) * half;
            return transform.position + new Vector3(x, y, p.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : (near - transform.position) / Mathf.Sqrt((near - transform.position).sqrMagnitude);
            return new Ray(near, dir);
        }
    }

    public class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left, right, top, bottom;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}
