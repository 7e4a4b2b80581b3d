/*
 * Lets players place a still or animated picture, with optional glowing particles, behind a menu
 * screen, with its settings and image files kept in a folder of their own. The plug-in entry point
 * creates that folder tree, binds the edit key and starts a manager object that lives across scene
 * loads. SceneBackground keeps one background object per active scene: Ensure finds or creates it,
 * and Configure reloads the image only when the file name changes. Each Configure call re-derives
 * the sorting slot from the scene's own sprites and world-space canvases, and the view rectangle
 * from the camera and the menu targets. Update then steps GIF frames on unscaled time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using DiskCardGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace InscryptionUICustomizer
{
    [BepInPlugin(Guid, "Inscryption UI Customizer", "1.0.0")]
    public class UICustomizerPlugin : BaseUnityPlugin
    {
        public const string Guid = "trae.inscryption.uicustomizer";
        // 独立外观版本号，用于确认游戏实际加载的是哪一个插件构建。
        public const string BuildStamp = "v12";
        public ConfigEntry<KeyCode> ToggleKey;
        public static UICustomizerPlugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }
        public static string ConfigDirectory { get; private set; }
        public static string BackgroundDirectory { get; private set; }

        /// <summary>
        /// Appends a line stamped with HH:mm:ss.fff to debug.log in the config folder. It does
        /// nothing until Awake has set ConfigDirectory, and it swallows every I/O error so logging
        /// can never break the caller.
        /// </summary>
        public static void DebugLog(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(ConfigDirectory)) return;
                File.AppendAllText(Path.Combine(ConfigDirectory, "debug.log"), DateTime.Now.ToString("HH:mm:ss.fff") + "  " + message + Environment.NewLine);
            }
            catch { }
        }

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            // 优先使用 BepInEx 配置目录，回退到 BepInEx 根目录下的 config。
            string bepConfig = Paths.ConfigPath;
            if (string.IsNullOrEmpty(bepConfig)) bepConfig = Path.Combine(Paths.BepInExRootPath, "config");
            // Everything the plug-in reads or writes lives under this folder. Background file
            // names are later resolved only inside its backgrounds subfolder.
            ConfigDirectory = Path.Combine(bepConfig, "UICustomizer");
            BackgroundDirectory = Path.Combine(ConfigDirectory, "backgrounds");
            try
            {
                Directory.CreateDirectory(ConfigDirectory);
                // CreateDirectory does nothing if the folder already exists, so running this on
                // every start is harmless.
                Directory.CreateDirectory(BackgroundDirectory);
                Directory.CreateDirectory(Path.Combine(ConfigDirectory, "scenes"));
            }
            catch (Exception e) { Log.LogError("创建配置目录失败: " + e); }

            ToggleKey = Config.Bind("General", "ToggleKey", KeyCode.F8, "按键切换界面编辑模式。进入主菜单或凯西模组菜单后按下。");

            var go = new GameObject("UICustomizer_Manager");
            // The manager object must survive scene changes because menus live in separate scenes.
            // Without this it would be destroyed at the first scene load.
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<UICustomizerManager>();

            Log.LogInfo("界面自定义插件已加载。版本=" + BuildStamp + " 编辑键=" + ToggleKey.Value);
            Log.LogInfo("背景图片目录: " + BackgroundDirectory);
        }
    }

    /// <summary>
    /// The backdrop object for one scene. It owns its decoded texture, its sprite and its particle
    /// child, and frees them itself because Unity does not release them through garbage collection.
    /// </summary>
    public class SceneBackground : MonoBehaviour
    {
        private SpriteRenderer sr;
        private string loadedFile = "";
        private SceneConfig config;
        private Texture2D texture;
        private Sprite sprite;
        private GifData gif;
        private int frameIndex;
        private float frameTimer;

        private WorldParticleEffect particles;
        private int particleLayerId;
        private int particleOrder;
        private Vector3 viewCenter;
        private Vector3 viewSize;

        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects. A background that ClearAll or
        /// Configure has deactivated is therefore reused rather than duplicated. The scene filter
        /// gives each scene its own instance, because the new object is created in the active
        /// scene.
        /// </summary>
        public static SceneBackground Ensure(SceneConfig cfg, List<MenuTarget> targets)
        {
            var active = SceneManager.GetActiveScene();
            SceneBackground found = null;
            var all = Resources.FindObjectsOfTypeAll<SceneBackground>();
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i] != null && all[i].gameObject.scene == active)
                {
                    found = all[i];
                    break;
                }
            }
            if (found == null)
                found = new GameObject("UICustomizer_Background").AddComponent<SceneBackground>();
            found.Configure(cfg, targets);
            return found;
        }

        /// <summary>
        /// Runs during AddComponent, so sr exists before Ensure calls Configure on a new instance.
        /// The renderer stays off until an image has loaded.
        /// </summary>
        private void Awake()
        {
            sr = GetComponent<SpriteRenderer>();
            if (sr == null) sr = gameObject.AddComponent<SpriteRenderer>();
            sr.enabled = false;
        }

        /// <summary>
        /// A null config tears everything down. Otherwise position, scale, sorting and alpha are
        /// recomputed on every call, but the image is decoded again only on a file name change.
        /// </summary>
        public void Configure(SceneConfig cfg, List<MenuTarget> targets)
        {
            config = cfg;
            if (cfg == null)
            {
                ClearAll();
                return;
            }

            // 只有在文件名改变时才重新解码；位置/透明度/显隐仍然实时生效。
            string fileName = string.IsNullOrEmpty(cfg.background) ? "" : Path.GetFileName(cfg.background);
            if (!string.Equals(fileName, loadedFile, StringComparison.OrdinalIgnoreCase))
            {
                DestroyCurrentImage();
                loadedFile = fileName;
                if (!string.IsNullOrEmpty(fileName)) LoadImageFile(fileName);
            }

            // 先读取目标/原背景信息；粒子需要排在这些内容上方，但仍应位于按钮之下。
            int layerIndex;
            int order;
            int minOther;
            int maxBackground;
            ComputeSorting(out layerIndex, out order, out minOther, out maxBackground, cfg.backgroundParticles);
            int layerId = SortingLayerUtil.GetId(layerIndex);

            // 继承按钮所在的层级/相机层；排序始终强制低于按钮。
            int referenceLayer = GetReferenceLayer(targets);
            gameObject.layer = referenceLayer;
            // A failed load leaves sprite null, so a missing or broken file simply hides the
            // renderer instead of showing something stale.
            bool visible = sprite != null && !cfg.backgroundHidden;
            sr.enabled = visible;
            sr.sortingLayerID = layerId;
            sr.sortingOrder = order;
            sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01(cfg.backgroundAlpha));

            // Unity 相机坐标/缩放不是独立 CSS 像素；根据按钮投影推导布局坐标所在的 2D 视口。
            ComputeView(targets, out viewCenter, out viewSize);
            transform.position = viewCenter;
            // The sprite has its pivot in the centre, so placing the transform at viewCenter
            // centres the picture. Scaling to viewSize makes the 100 pixels-per-unit base size
            // irrelevant.
            if (sprite != null)
            {
                Vector3 spriteSize = sprite.bounds.size;
                if (spriteSize.x > 0.0001f && spriteSize.y > 0.0001f)
                {
                    float sx, sy;
                    if (cfg.backgroundCover)
                    {
                        // Cover keeps the aspect ratio and overflows on one axis. Example: a 16x9
                        // view with a 10x10 sprite gives max(1.6, 0.9) = 1.6, so the sprite
                        // becomes 16x16 and is cropped vertically.
                        sx = sy = Mathf.Max(viewSize.x / spriteSize.x, viewSize.y / spriteSize.y);
                    }
                    else
                    {
                        // Without cover, each axis is stretched on its own. The same 10x10 sprite
                        // becomes 16x9, which distorts it.
                        sx = viewSize.x / spriteSize.x;
                        sy = viewSize.y / spriteSize.y;
                    }
                    transform.localScale = new Vector3(sx, sy, 1f);
                }
            }

            particleLayerId = layerId;
            // Particles take the slot just above the image that ComputeSorting reserved with a gap
            // of 2. Example: minOther 10 gives order 8 and particles 9. If order+1 would reach the
            // lowest foreground order, which can happen after clamping, the particles share the
            // image's order instead.
            particleOrder = order + 1;
            if (minOther != int.MaxValue && particleOrder >= minOther) particleOrder = order;

            if (cfg.backgroundParticles)
            {
                if (particles == null)
                {
                    var go = new GameObject("UICustomizer_BackgroundParticles");
                    go.layer = gameObject.layer;
                    go.transform.SetParent(transform, false);
                    particles = go.AddComponent<WorldParticleEffect>();
                }
                // The particle area matches the visible view rectangle, with a thin depth.
                var bounds = new Bounds(viewCenter, new Vector3(viewSize.x, viewSize.y, 0.1f));
                particles.Init(bounds, particleLayerId, particleOrder, new Color(1f, 0.90f, 0.55f, 1f));
            }
            else if (particles != null)
            {
                UnityEngine.Object.Destroy(particles.gameObject);
                particles = null;
            }

            // Deactivating when there is nothing to draw also stops Update, so a hidden GIF costs
            // no per-frame texture uploads.
            gameObject.SetActive(visible || cfg.backgroundParticles);
            UICustomizerPlugin.Log.LogInfo(string.Format("背景配置: 文件={0} 图层索引={1} 排序={2} 按钮最小排序={3} 原背景最大排序={4} 尺寸={5}x{6} 粒子={7}",
                string.IsNullOrEmpty(loadedFile) ? "(无)" : loadedFile, layerIndex, order,
                minOther == int.MaxValue ? "无" : minOther.ToString(), maxBackground == int.MinValue ? "无" : maxBackground.ToString(),
                viewSize.x.ToString("0.00"), viewSize.y.ToString("0.00"), cfg.backgroundParticles));
        }

        /// <summary>
        /// Changes only the tint alpha, with no reload or re-layout, so it is cheap enough to call
        /// on every slider change.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            if (sr != null) sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01(alpha));
        }

        /// <summary>
        /// Takes the camera layer of the first active menu target. Before any target is active, it
        /// uses the first enabled sprite in the scene under the menu root for that scene. As a last
        /// resort it keeps its own layer.
        /// </summary>
        private int GetReferenceLayer(List<MenuTarget> targets)
        {
            if (targets != null)
                for (int i = 0; i < targets.Count; i++)
                    if (targets[i] != null && targets[i].Active)
                        return targets[i].transform.gameObject.layer;
            // 按钮还未准备好时，回退到当前场景中可见 SpriteRenderer 的实际层级。
            var active = SceneManager.GetActiveScene();
            var scene = active.name;
            string requiredRoot = scene == "Start" ? "StartScreen" : (scene == "Ascension_Configure" ? "Screens" : null);
            var spritesAny = Resources.FindObjectsOfTypeAll<SpriteRenderer>();
            for (int i = 0; i < spritesAny.Length; i++)
            {
                var sprite = spritesAny[i];
                if (sprite == null || !sprite.enabled || !sprite.gameObject.activeInHierarchy) continue;
                if (sprite.gameObject.scene != active) continue;
                if (requiredRoot != null && !HasAncestor(sprite.transform, requiredRoot)) continue;
                return sprite.gameObject.layer;
            }
            return gameObject.layer;
        }

        private void ClearAll()
        {
            DestroyCurrentImage();
            loadedFile = "";
            if (particles != null)
            {
                UnityEngine.Object.Destroy(particles.gameObject);
                particles = null;
            }
            if (sr != null) sr.enabled = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Resolves the name only inside BackgroundDirectory. The extension check ignores case, so
        /// ".GIF" also takes the animated path. Any exception logs and releases whatever was half
        /// created, leaving sprite null.
        /// </summary>
        private void LoadImageFile(string fileName)
        {
            string path = Path.Combine(UICustomizerPlugin.BackgroundDirectory, fileName);
            if (!File.Exists(path)) { UICustomizerPlugin.Log.LogWarning("背景文件不存在: " + path); return; }
            try
            {
                byte[] data = File.ReadAllBytes(path);
                bool isGif = Path.GetExtension(path).ToLowerInvariant() == ".gif";
                if (isGif)
                {
                    gif = GifDecoder.Decode(data);
                    // The texture is sized once from the GIF header. Every frame's pixel array
                    // must have exactly Width*Height entries to be copied in whole.
                    texture = new Texture2D(gif.Width, gif.Height, TextureFormat.RGBA32, false);
                    texture.name = "UICustomizer_GIF";
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.filterMode = FilterMode.Bilinear;
                    // 首帧完整应用解码器已经合成好的像素；后续帧按事件时长更新。
                    texture.SetPixels32(gif.Frames[0].Pixels);
                    // Apply with makeNoLongerReadable false keeps the texture writable, which the
                    // later SetPixels32 calls in Update need. No mipmaps are built.
                    texture.Apply(false, false);
                    sprite = Sprite.Create(texture, new Rect(0, 0, gif.Width, gif.Height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
                    sprite.name = "UICustomizer_GIFSprite";
                    frameIndex = 0;
                    frameTimer = 0f;
                    UICustomizerPlugin.Log.LogInfo("已加载动态 GIF: " + fileName + " " + gif.Width + "x" + gif.Height + " 帧数=" + gif.Frames.Count);
                }
                else
                {
                    gif = null;
                    // The 2x2 size is only a placeholder. LoadImage resizes the texture to the
                    // decoded image.
                    texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    texture.name = "UICustomizer_Image";
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.filterMode = FilterMode.Bilinear;
                    if (!ImageConversion.LoadImage(texture, data))
                        throw new Exception("Unity 无法解码图片");
                    sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
                    sprite.name = "UICustomizer_ImageSprite";
                    UICustomizerPlugin.Log.LogInfo("已加载静态背景: " + fileName + " " + texture.width + "x" + texture.height);
                }
                if (sr == null) sr = GetComponent<SpriteRenderer>();
                sr.sprite = sprite;
            }
            catch (Exception e)
            {
                UICustomizerPlugin.Log.LogError("加载背景图片失败: " + fileName + "\n" + e);
                DestroyCurrentImage();
            }
        }

        private void DestroyCurrentImage()
        {
            // Detaching the sprite first keeps the renderer from pointing at a destroyed sprite.
            // Resetting the frame state stops Update from indexing frames that no longer exist.
            if (sr != null) sr.sprite = null;
            if (sprite != null) { UnityEngine.Object.Destroy(sprite); sprite = null; }
            if (texture != null) { UnityEngine.Object.Destroy(texture); texture = null; }
            gif = null;
            frameIndex = 0;
            frameTimer = 0f;
        }

        private void Update()
        {
            // Nothing to animate for still images, single-frame GIFs or a hidden renderer.
            if (gif == null || gif.Frames.Count <= 1 || texture == null || sr == null || !sr.enabled) return;
            // Unscaled time keeps the animation running while the game time scale is paused or
            // slowed.
            frameTimer += Time.unscaledDeltaTime * 1000f;
            int delay = gif.Frames[frameIndex].DelayMs;
            // A delay of zero or less is treated as 100 ms.
            if (delay <= 0) delay = 100;
            // 每帧最多追赶 8 帧，避免卡顿后长时间循环。
            int steps = 0;
            // Example: with 100 ms frames, a 0.35 s tick advances 3 frames and leaves 50 ms in the
            // timer. After a 2 s stall only 8 frames advance, and the remaining 1200 ms carry over
            // to later updates.
            while (frameTimer >= delay && steps++ < 8)
            {
                frameTimer -= delay;
                frameIndex = (frameIndex + 1) % gif.Frames.Count;
                delay = gif.Frames[frameIndex].DelayMs;
                if (delay <= 0) delay = 100;
            }
            texture.SetPixels32(gif.Frames[frameIndex].Pixels);
            texture.Apply(false, false);
        }

        /// <summary>
        /// The decoded texture and sprite are not part of the GameObject tree, so they have to be
        /// destroyed here or their memory would leak.
        /// </summary>
        private void OnDestroy()
        {
            if (particles != null) UnityEngine.Object.Destroy(particles.gameObject);
            DestroyCurrentImage();
        }

        /// <summary>
        /// Picks a camera in this order: the main camera, then an active orthographic camera at
        /// depth about 0, then the first enabled camera. With no camera at all, it falls back to a
        /// 4x2.25 rectangle at the origin.
        /// </summary>
        private void ComputeView(List<MenuTarget> targets, out Vector3 center, out Vector3 size)
        {
            Camera cam = Camera.main;
            if (cam == null || !cam.isActiveAndEnabled)
            {
                foreach (var candidate in Camera.allCameras)
                {
                    if (candidate != null && candidate.isActiveAndEnabled && candidate.orthographic && Mathf.Abs(candidate.depth) < 0.01f)
                    {
                        cam = candidate;
                        break;
                    }
                }
            }
            if (cam == null)
            {
                var cameras = Camera.allCameras;
                if (cameras.Length != 0) cam = cameras[0];
            }
            if (cam == null)
            {
                center = Vector3.zero;
                size = new Vector3(4f, 2.25f, 0f);
                return;
            }

            // Without active targets, the focus is a point 10 units in front of the camera. With
            // targets, it is the average centre of their world bounds.
            Vector3 focus = cam.transform.position + cam.transform.forward * 10f;
            float count = 0f;
            Vector3 sum = Vector3.zero;
            if (targets != null)
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    if (targets[i] != null && targets[i].Active)
                    {
                        Bounds b = targets[i].GetWorldBounds();
                        sum += b.center;
                        count++;
                    }
                }
            }
            if (count > 0f) focus = sum / count;

            float depth = Vector3.Dot(focus - cam.transform.position, cam.transform.forward);
            // A focus behind the camera (depth below 0.1) or near the far plane would place the
            // backdrop where it is not rendered, so it moves to the near plane plus 1. Example:
            // near 0.3 gives depth 1.3.
            if (depth < 0.1f || depth > cam.farClipPlane - 0.5f) depth = cam.nearClipPlane + 1f;
            // 背景放在按钮后方一个单位。
            float distance = depth + 1f;
            float height;
            if (cam.orthographic)
                height = cam.orthographicSize * 2f;
            else
                height = 2f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float width = height * cam.aspect;
            center = cam.transform.position + cam.transform.forward * distance;
            size = new Vector3(width, height, 0f);
        }

        /// <summary>
        /// Collects enabled sprite renderers and world-space canvases under the menu root for the
        /// scene, skipping this object and its children. It then keeps only those on the lowest
        /// sorting layer and splits them into background and foreground by name.
        /// </summary>
        private void ComputeSorting(out int layerIndex, out int order, out int minOther, out int maxBackground, bool reserveParticleOrder)
        {
            layerIndex = 0;
            order = -1;
            minOther = int.MaxValue;
            maxBackground = int.MinValue;
            var active = SceneManager.GetActiveScene();
            string scene = active.name;
            string requiredRoot = null;
            if (scene == "Start") requiredRoot = "StartScreen";
            else if (scene == "Ascension_Configure") requiredRoot = "Screens";
            else if (HasAnyRoot("Screens")) requiredRoot = "Screens";
            else if (HasAnyRoot("StartScreen")) requiredRoot = "StartScreen";

            var layers = new List<int>();
            var orders = new List<int>();
            var isBackground = new List<bool>();

            foreach (var renderer in Resources.FindObjectsOfTypeAll<SpriteRenderer>())
            {
                if (renderer == null || renderer == sr || !renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;
                if (renderer.gameObject.scene != active) continue;
                if (renderer.gameObject.name.StartsWith("UICustomizer") || renderer.transform.IsChildOf(transform)) continue;
                if (requiredRoot != null && !HasAncestor(renderer.transform, requiredRoot)) continue;
                layers.Add(SortingLayerUtil.GetIndex(renderer.sortingLayerID));
                orders.Add(renderer.sortingOrder);
                isBackground.Add(IsBackground(renderer.transform));
            }

            foreach (var canvas in Resources.FindObjectsOfTypeAll<Canvas>())
            {
                if (canvas == null || canvas.renderMode != RenderMode.WorldSpace || !canvas.enabled || !canvas.gameObject.activeInHierarchy) continue;
                if (canvas.gameObject.scene != active) continue;
                if (canvas.gameObject.name.StartsWith("UICustomizer") || canvas.transform.IsChildOf(transform)) continue;
                if (requiredRoot != null && !HasAncestor(canvas.transform, requiredRoot)) continue;
                layers.Add(SortingLayerUtil.GetIndex(canvas.sortingLayerID));
                orders.Add(canvas.sortingOrder);
                isBackground.Add(IsBackground(canvas.transform));
            }

            if (layers.Count == 0)
            {
                // With nothing to compare against, it uses -1, or -2 with particles so the
                // particles can take -1.
                order = reserveParticleOrder ? -2 : -1;
                return;
            }

            int lowestLayer = int.MaxValue;
            for (int i = 0; i < layers.Count; i++)
                if (layers[i] < lowestLayer) lowestLayer = layers[i];
            layerIndex = lowestLayer;

            // Only the lowest layer counts, because the backdrop is placed on that layer and items
            // on higher layers already draw above it.
            for (int i = 0; i < layers.Count; i++)
            {
                if (layers[i] != lowestLayer) continue;
                if (isBackground[i])
                {
                    if (orders[i] > maxBackground) maxBackground = orders[i];
                }
                else if (orders[i] < minOther)
                {
                    minOther = orders[i];
                }
            }

            // 尽量排在原背景之上，同时为粒子预留按钮之下的位置。
            int aboveBackground = maxBackground == int.MinValue ? int.MinValue : maxBackground + 1;
            int gap = reserveParticleOrder ? 2 : 1;
            int belowOthers = minOther == int.MaxValue ? int.MaxValue : minOther - gap;
            if (aboveBackground == int.MinValue && belowOthers == int.MaxValue) order = -1;
            else if (aboveBackground == int.MinValue) order = belowOthers;
            else if (belowOthers == int.MaxValue) order = aboveBackground;
            else if (aboveBackground <= belowOthers) order = aboveBackground;
            else order = belowOthers;
            // Unity stores sorting order as a 16-bit signed value, so results outside
            // -32768..32767 are clamped here.
            order = Mathf.Clamp(order, -32768, 32767);
        }

        private static bool HasAnyRoot(string rootName)
        {
            var roots = SceneManager.GetActiveScene().GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
                if (roots[i] != null && roots[i].name == rootName) return true;
            return false;
        }

        /// <summary>
        /// Checks the transform itself and then its parents, with at most 64 levels examined.
        /// </summary>
        private static bool HasAncestor(Transform t, string name)
        {
            Transform current = t;
            int depth = 0;
            for (; current != null && depth++ < 64; current = current.parent)
                if (current.name == name) return true;
            return false;
        }

        /// <summary>
        /// A renderer counts as background if it or any parent has one of these words in its name,
        /// ignoring case. "BG" must be the whole name or a "BG_" prefix, so a name like "BGx" does
        /// not count.
        /// </summary>
        private static bool IsBackground(Transform t)
        {
            Transform current = t;
            int depth = 0;
            for (; current != null && depth++ < 64; current = current.parent)
            {
                string name = current.name;
                if (name.IndexOf("background", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                if (name.IndexOf("wide_fill", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                if (name.IndexOf("backdrop", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                if (name.Equals("BG", StringComparison.OrdinalIgnoreCase) || name.StartsWith("BG_", StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }
    }
}
