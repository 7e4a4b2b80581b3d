/*
 * Keeps per-scene interface settings in two files under the plugin's "scenes" folder: a JSON file
 * with the scene-wide and background fields, and a tab-separated text file with one line per
 * adjusted element. Get serves a cached SceneConfig or builds one from disk, and always replaces
 * the element list with what LoadElements reads from the text file. Save writes both files and
 * stores the instance in the cache. Callers look elements up by key through Find or FindOrCreate
 * and change the shared cached object directly. PathUtil builds the readable hierarchy path stored
 * beside each key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace InscryptionUICustomizer
{
    // 某场景的调整记录：key -> ElementState；外加背景配置
    [Serializable]
    public class ElementState
    {
        /// <summary>
        /// Find and FindOrCreate match on key alone; path is overwritten on every FindOrCreate hit,
        /// so it only reflects the latest lookup.
        /// </summary>
        public string key;      // 稳定键：场景名 + 对象路径（运行时唯一名）
        public string path;     // 便于核对的层级路径（#1#2 表示同名兄弟序号）
        /// <summary>
        /// Each has* flag says whether the values after it apply; ResetState clears the flags but
        /// leaves px, py and sx, sy, sz as they were.
        /// </summary>
        public bool hasPos;  public float px, py;
        public bool hasScale; public float sx, sy, sz;
        public bool hasTint; public float cr, cg, cb, ca;
        public bool particles;          // 粒子效果是否开启（开/关，落实到元素）
        /// <summary>
        /// hw and hh start at 1 and ResetState puts them back to 1.
        /// </summary>
        public bool hasHitbox; public float hw = 1f, hh = 1f; // 用户改过的点击命中框尺寸（LayoutElement，蓝框随之缩放）
        public bool hasFixedHitboxWidth; public float fixedHitboxWidth = 1f;   // 固定点击框宽度
        public bool hasFixedHitboxHeight; public float fixedHitboxHeight = 1f; // 固定点击框高度
        /// <summary>
        /// ResetState never touches hasBase or the b* values, so the recorded originals survive a
        /// reset.
        /// </summary>
        public bool hasBase; public float bpx, bpy, bsx, bsy, bsz; // 基准值（首次覆盖前的原始值），用于"恢复默认"

        /// <summary>
        /// Only fills white when no tint is active yet; it does not set hasTint, so the caller must
        /// do that.
        /// </summary>
        public void EnsureTintDefaults()
        {
            if (!hasTint) { cr = 1f; cg = 1f; cb = 1f; ca = 1f; } // 首次启用染色：白色=原色不变
        }
        /// <summary>
        /// Built from the stored components whether or not hasTint is set.
        /// </summary>
        public Color TintColor { get { return new Color(cr, cg, cb, ca); } }
    }

    [Serializable]
    public class SceneConfig
    {
        public string scene;
        public List<ElementState> elements = new List<ElementState>();
        public string background = "";        // 背景图路径（启动时加载，覆盖主菜单的默认背景）
        public bool backgroundCover = true;   // true：覆盖模式（保持比例铺满/顶到顶）；false：一般（铺满，可能变形）
        /// <summary>
        /// Get turns any stored value of 0 or below into 1, so a fully transparent background is
        /// read back as opaque.
        /// </summary>
        public float backgroundAlpha = 1f;    // 背景不透明度 0~1
        public bool backgroundParticles;      // 背景粒子效果（开启时在背景层实例化）
        public bool backgroundUserCleared;    // 用户是否点过"移除"；区分从没设置/默认背景与手动清除
        public bool backgroundHidden;         // 是否隐藏系统原有主菜单背景
    }

    public static class ConfigStore
    {
        /// <summary>
        /// Keyed by the scene name after Get's "unknown" substitution; every Get for a scene
        /// returns the same instance until Reload or Save replaces it.
        /// </summary>
        static readonly Dictionary<string, SceneConfig> Cache = new Dictionary<string, SceneConfig>();

        public static string SceneFilePath(string scene)
        {
            // Both files for a scene share the sanitized name, differing only in extension.
            return Path.Combine(UICustomizerPlugin.ConfigDirectory, "scenes", SceneSafeName(scene) + ".json");
        }
        // 元素调整列表（简单的逐行文本，不依赖任何 JSON 库）
        public static string ElementsFilePath(string scene)
        {
            return Path.Combine(UICustomizerPlugin.ConfigDirectory, "scenes", SceneSafeName(scene) + ".elements.txt");
        }

        static string SceneSafeName(string scene)
        {
            var safe = scene;
            // Each invalid character becomes '_', e.g. "Main/Menu" gives "Main_Menu", which is
            // also the name for a scene literally called "Main_Menu", so both would share files.
            foreach (var c in Path.GetInvalidFileNameChars()) safe = safe.Replace(c, '_');
            if (string.IsNullOrEmpty(safe)) safe = "scene";
            return safe;
        }

        public static SceneConfig Get(string scene)
        {
            if (string.IsNullOrEmpty(scene)) scene = "unknown";
            SceneConfig cfg;
            // A cached null entry is treated as a miss and rebuilt from disk.
            if (Cache.TryGetValue(scene, out cfg) && cfg != null) return cfg;
            var path = SceneFilePath(scene);
            if (File.Exists(path))
            {
                try
                {
                    var json = File.ReadAllText(path, System.Text.Encoding.UTF8);
                    // On a read or parse exception cfg stays null and a fresh default config is
                    // used below.
                    cfg = JsonUtility.FromJson<SceneConfig>(json);
                }
                catch (Exception e)
                {
                    UICustomizerPlugin.Log.LogError("读取界面配置失败 " + path + "\n" + e);
                }
            }
            if (cfg == null) cfg = new SceneConfig();
            cfg.scene = scene;
            // Any element list inside the JSON is discarded here; the text file is the only source
            // for elements.
            cfg.elements = LoadElements(scene);   // 元素列表由独立文本文件提供
            if (cfg.backgroundAlpha <= 0f) cfg.backgroundAlpha = 1f; // 旧配置无此字段时兜底
            Cache[scene] = cfg;
            return cfg;
        }

        // 重新从磁盘读取该场景的配置（覆盖时必须用）。元素列表由 LoadElements 从 .elements.txt 读取。
        public static void Reload(string scene)
        {
            if (string.IsNullOrEmpty(scene)) scene = "unknown";
            // Dropping the cache entry forces Get to read disk; references callers still hold to
            // the old instance stop being the cached one and their unsaved changes are not kept.
            Cache.Remove(scene);
            Get(scene);
        }

        public static void Save(SceneConfig cfg)
        {
            if (cfg == null) return;
            try
            {
                var path = SceneFilePath(cfg.scene);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // 配置写进 JSON
                var json = JsonUtility.ToJson(cfg, true);
                // UTF-8 without a byte order mark.
                File.WriteAllText(path, json, new System.Text.UTF8Encoding(false));

                // 元素列表单独写一份简单的逐行文本文件（一定写，不受 JSON 尺寸影响）
                SaveElements(cfg);

                Cache[cfg.scene] = cfg;
                int n = cfg.elements == null ? 0 : cfg.elements.Count;
                UICustomizerPlugin.Log.LogInfo("界面配置已保存: " + path + "  元素=" + n + "  背景=" + cfg.background);
                // 落盘留痕：每个元素在磁盘上保存了什么
                UICustomizerPlugin.DebugLog("SAVE scene=" + cfg.scene + " elements=" + n + " background=" + cfg.background + " userCleared=" + cfg.backgroundUserCleared);
                if (cfg.elements != null)
                    for (int i = 0; i < cfg.elements.Count; i++)
                    {
                        var s = cfg.elements[i];
                        if (s == null) continue;
                        UICustomizerPlugin.DebugLog("  key=" + s.key + " pos=" + s.hasPos + "(" + s.px.ToString("0.###") + "," + s.py.ToString("0.###") + ") scale=" + s.hasScale + "(" + s.sx.ToString("0.###") + ") tint=" + s.hasTint + "(" + s.cr.ToString("0.##") + "," + s.cg.ToString("0.##") + "," + s.cb.ToString("0.##") + "," + s.ca.ToString("0.##") + ") particles=" + s.particles);
                    }
            }
            catch (Exception e)
            {
                UICustomizerPlugin.Log.LogError("保存界面配置失败\n" + e);
            }
        }

        // ---- 元素列表的简单文本格式 ----
        // 第一行是文件头；之后每个元素一行，字段用 TAB 分隔（字段内的 TAB 和换行已转义）。
        static void SaveElements(SceneConfig cfg)
        {
            try
            {
                var path = ElementsFilePath(cfg.scene);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var sb = new System.Text.StringBuilder();
                // LoadElements skips every line whose first character is '#', which is how this
                // header is ignored.
                sb.AppendLine("# uicustomizer-elements-1");
                if (cfg.elements != null)
                    for (int i = 0; i < cfg.elements.Count; i++)
                    {
                        var e = cfg.elements[i];
                        if (e == null) continue;
                        // 28 columns in a fixed order that LoadElements reads back in the same
                        // order: key, path, position 3, scale 4, tint 5, particles 1, hitbox 3,
                        // base 6, then fixed width 2 and fixed height 2. A null key or path is
                        // written as an empty field.
                        sb.Append(Escape(e.key)).Append('\t')
                          .Append(Escape(e.path)).Append('\t')
                          .Append(Bool(e.hasPos)).Append('\t').Append(F(e.px)).Append('\t').Append(F(e.py)).Append('\t')
                          .Append(Bool(e.hasScale)).Append('\t').Append(F(e.sx)).Append('\t').Append(F(e.sy)).Append('\t').Append(F(e.sz)).Append('\t')
                          .Append(Bool(e.hasTint)).Append('\t').Append(F(e.cr)).Append('\t').Append(F(e.cg)).Append('\t').Append(F(e.cb)).Append('\t').Append(F(e.ca)).Append('\t')
                          .Append(Bool(e.particles)).Append('\t')
                          .Append(Bool(e.hasHitbox)).Append('\t').Append(F(e.hw)).Append('\t').Append(F(e.hh)).Append('\t')
                          .Append(Bool(e.hasBase)).Append('\t').Append(F(e.bpx)).Append('\t').Append(F(e.bpy)).Append('\t').Append(F(e.bsx)).Append('\t').Append(F(e.bsy)).Append('\t').Append(F(e.bsz)).Append('\t')
                          .Append(Bool(e.hasFixedHitboxWidth)).Append('\t').Append(F(e.fixedHitboxWidth)).Append('\t')
                          .Append(Bool(e.hasFixedHitboxHeight)).Append('\t').Append(F(e.fixedHitboxHeight));
                        sb.AppendLine();
                    }
                File.WriteAllText(path, sb.ToString(), new System.Text.UTF8Encoding(false));
            }
            catch (Exception e)
            {
                UICustomizerPlugin.Log.LogError("保存元素列表失败\n" + e);
            }
        }

        static List<ElementState> LoadElements(string scene)
        {
            var list = new List<ElementState>();
            try
            {
                var path = ElementsFilePath(scene);
                if (!File.Exists(path)) return list;
                var lines = File.ReadAllLines(path, System.Text.Encoding.UTF8);
                foreach (var raw in lines)
                {
                    if (string.IsNullOrEmpty(raw) || raw[0] == '#') continue;
                    var f = raw.Split('\t');
                    // The first 24 columns (through the base values) are required; shorter lines
                    // are dropped without logging.
                    if (f.Length < 24) continue; // 结构过短的行视为损坏，跳过
                    var e = new ElementState();
                    int k = 0;
                    e.key = Unescape(f[k++]);
                    e.path = Unescape(f[k++]);
                    e.hasPos = PB(f[k++]); e.px = PF(f[k++]); e.py = PF(f[k++]);
                    e.hasScale = PB(f[k++]); e.sx = PF(f[k++]); e.sy = PF(f[k++]); e.sz = PF(f[k++]);
                    e.hasTint = PB(f[k++]); e.cr = PF(f[k++]); e.cg = PF(f[k++]); e.cb = PF(f[k++]); e.ca = PF(f[k++]);
                    e.particles = PB(f[k++]);
                    e.hasHitbox = PB(f[k++]); e.hw = PF(f[k++]); e.hh = PF(f[k++]);
                    e.hasBase = PB(f[k++]); e.bpx = PF(f[k++]); e.bpy = PF(f[k++]); e.bsx = PF(f[k++]); e.bsy = PF(f[k++]); e.bsz = PF(f[k++]);
                    // 以下 4 个是较新的新增列：旧文件没有这些列，老用户升级后读起来全部取默认值（旧数据完整保留）
                    if (f.Length > k) e.hasFixedHitboxWidth = PB(f[k++]);
                    if (f.Length > k) e.fixedHitboxWidth = PF(f[k++]);
                    if (f.Length > k) e.hasFixedHitboxHeight = PB(f[k++]);
                    if (f.Length > k) e.fixedHitboxHeight = PF(f[k++]);
                    list.Add(e);
                }
            }
            catch (Exception e)
            {
                // An exception part way through still returns the elements parsed before it.
                UICustomizerPlugin.Log.LogError("读取元素列表失败\n" + e);
            }
            return list;
        }

        static string Bool(bool v) { return v ? "1" : "0"; }
        /// <summary>
        /// Any text other than "1", including empty or "true", reads as false.
        /// </summary>
        static bool PB(string s) { return s == "1"; }
        /// <summary>
        /// The "R" round-trip format with invariant culture lets PF read back the exact same float
        /// regardless of locale.
        /// </summary>
        static string F(float v) { return v.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
        /// <summary>
        /// A field that fails to parse yields 0, since TryParse sets the out value to 0 on failure.
        /// </summary>
        static float PF(string s) { float r; float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r); return r; }
        /// <summary>
        /// Backslashes are doubled first so the escapes added afterwards are not doubled again;
        /// e.g. a key with an embedded tab is written as backslash followed by 't'.
        /// </summary>
        static string Escape(string s) { if (string.IsNullOrEmpty(s)) return ""; return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n"); }
        static string Unescape(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var out_ = new System.Text.StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
                // A backslash followed by any other character, or at the very end, is kept
                // literally.
                if (c == '\\' && i + 1 < s.Length)
                {
                    var d = s[i + 1];
                    if (d == '\\') { out_.Append('\\'); i++; continue; }
                    if (d == 't') { out_.Append('\t'); i++; continue; }
                    if (d == 'r') { out_.Append('\r'); i++; continue; }
                    if (d == 'n') { out_.Append('\n'); i++; continue; }
                }
                out_.Append(c);
            }
            return out_.ToString();
        }

        /// <summary>
        /// Returns the first element with this key and refreshes its path; otherwise appends a new
        /// element with all flags off, hitbox sizes 1 and zero tint, which becomes part of the
        /// cached config the next Save writes.
        /// </summary>
        public static ElementState FindOrCreate(SceneConfig cfg, string key, string path)
        {
            if (cfg == null) return null;
            for (int i = 0; i < cfg.elements.Count; i++)
                if (cfg.elements[i] != null && cfg.elements[i].key == key) { cfg.elements[i].path = path; return cfg.elements[i]; }
            var s = new ElementState { key = key, path = path };
            cfg.elements.Add(s);
            return s;
        }

        // 只查找，不创建。主菜单无任何调整记录时用它——否则每个组件（含挂了 Button
        // 的选项按钮）都会被 Apply 写进 cfg.elements，触发一次保存 → 死循环。
        public static ElementState Find(SceneConfig cfg, string key)
        {
            if (cfg == null) return null;
            for (int i = 0; i < cfg.elements.Count; i++)
                if (cfg.elements[i] != null && cfg.elements[i].key == key) return cfg.elements[i];
            return null;
        }

        // 重置某个元素的调整
        public static void ResetState(ElementState s)
        {
            // Position, scale and base values are left in place; only the flags, hitbox sizes and
            // tint are reset, with tint set to white.
            if (s == null) return;
            s.hasPos = false; s.hasScale = false; s.hasTint = false; s.particles = false;
            s.hasHitbox = false; s.hw = 1f; s.hh = 1f;
            s.hasFixedHitboxWidth = false; s.fixedHitboxWidth = 1f;
            s.hasFixedHitboxHeight = false; s.fixedHitboxHeight = 1f;
            s.cr = 1f; s.cg = 1f; s.cb = 1f; s.ca = 1f;
        }
    }

    // 构建相对于场景根的层级路径（用于核对对象，不是匹配键）
    public static class PathUtil
    {
        /// <summary>
        /// Walks from the transform up to its root, adding "#n" where n counts earlier siblings
        /// with the same name; e.g. the third child named "Button" after two earlier "Button"
        /// siblings becomes "Button#2", and the first gets no suffix.
        /// </summary>
        public static string GetPath(Transform t)
        {
            if (t == null) return "";
            var parts = new List<string>();
            var cur = t;
            int guard = 0;
            // guard limits the walk to 64 levels, so ancestors beyond that are left out of the
            // path.
            while (cur != null && guard++ < 64)
            {
                var name = cur.name;
                int prev = 0;
                if (cur.parent != null)
                    for (int i = 0; i < cur.GetSiblingIndex(); i++)
                    {
                        var sib = cur.parent.GetChild(i);
                        if (sib != null && sib.name == cur.name) prev++;
                    }
                if (prev > 0) name = name + "#" + prev;
                parts.Add(name);
                cur = cur.parent;
            }
            // Names were collected leaf first, so reversing puts the root at the start.
            parts.Reverse();
            return string.Join("/", parts.ToArray());
        }
    }
}
