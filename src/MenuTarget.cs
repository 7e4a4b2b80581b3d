/*
 * Finds the menu elements the player can rearrange in the active scene and wraps each one in a
 * MenuTarget that can read and change its layout and report its screen area, draw order and
 * tintable parts. TargetScanner.Scan builds the list in two passes: first the allowed
 * interactables, deduplicated by key, then, on the two known menu scenes only, title-like visual
 * containers under the menu root that no interactable already covers. Every geometry, sorting and
 * tint query skips objects whose names start with "UICustomizer", so the mod's own overlay objects
 * never count as part of a target. SortingLayerUtil turns sorting layer ids into their index in
 * the project's layer list so that layers can be compared in draw order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DiskCardGame;

namespace InscryptionUICustomizer
{
    /// <summary>Scanned UI element (button or other slottable).</summary>
    public class MenuTarget
    {
        /// <summary>
        /// The scanned component; null for visual targets.
        /// </summary>
        public MainInputInteractable interactable;
        /// <summary>
        /// Same object as interactable when it is a SlottableUIElement, otherwise null; it switches
        /// GetPosition and SetPosition to slot-aware handling.
        /// </summary>
        public SlottableUIElement slottable;
        /// <summary>
        /// Same object as interactable when it is a MenuCard; cards are keyed by their MenuAction
        /// and tint only their own root sprite.
        /// </summary>
        public MenuCard card;
        public UnityEngine.Transform transform;
        /// <summary>
        /// Deduplication key: "card:" plus the action, "path:" plus the hierarchy path, or
        /// "visual:" plus the path, so the three kinds never collide.
        /// </summary>
        public string key;
        public string path;
        /// <summary>
        /// Label shown for the target; Scan also sorts the final list by it.
        /// </summary>
        public string display;
        /// <summary>Non-interactable visuals (titles, footers, etc.)</summary>
        public bool isVisual;

        public bool Active
        {
            // Checks the transform for null first, so a target whose object has been destroyed
            // reads as inactive instead of throwing.
            get { return transform != null && transform.gameObject.activeInHierarchy; }
        }

        public UnityEngine.Vector2 GetPosition()
        {
            // SlottableUIElement.StartPosition holds the logical layout position;
            // localPosition may carry bob/hover offsets. Prefer StartPosition
            // when it's meaningful.
            var lp = transform.localPosition;
            // The StartPosition branch applies only to slottables that are active; otherwise the
            // raw local x and y are returned.
            if (slottable != null && Active)
            {
                // Example: sp (0,0) and lp (1,2) gives sp a squared length of 0 and lp a squared
                // length of 5, so the test fails and (1,2) is returned; sp (0.5,0) would be
                // returned.
                var sp = slottable.StartPosition;
                // StartPosition is (0,0) only before Init; if both are ~origin, just return local.
                if (sp.sqrMagnitude > 1e-6f || lp.sqrMagnitude < 1e-6f)
                    return sp;
            }
            return new UnityEngine.Vector2(lp.x, lp.y);
        }

        public void SetPosition(float x, float y)
        {
            // Only x and y change; z is kept so the element's depth stays as it was.
            var lp = transform.localPosition;
            lp.x = x;
            lp.y = y;
            transform.localPosition = lp;

            // Slotted elements only get the localPosition change; the others also hand the same x
            // and y to ReInitPosition.
            if (slottable != null && !slottable.Slotted)
                slottable.ReInitPosition(new UnityEngine.Vector2(x, y));
        }

        public float GetScale()
        {
            // Reports x alone, so after SetScaleXY with unequal axes this does not reflect y.
            return transform.localScale.x;
        }

        public void SetScale(float scale)
        {
            // Applies one uniform value to all three axes.
            transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
        }

        public void SetScaleXY(float x, float y)
        {
            var s = transform.localScale;
            // z is kept unchanged.
            transform.localScale = new UnityEngine.Vector3(x, y, s.z);
        }

        /// <summary>
        /// Unites everything the target could occupy: renderers, RectTransform corners, and 2D and
        /// 3D colliders. It includes inactive children because GetComponentsInChildren is called
        /// with true.
        /// </summary>
        public Bounds GetWorldBounds()
        {
            var found = false;
            // Starting with a zero-size box is replaced by the first real contribution, so
            // transform.position is not forced into the result.
            var bounds = new Bounds(transform.position, UnityEngine.Vector3.zero);

            var renderers = transform.GetComponentsInChildren<Renderer>(true);
            for (var i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                if (r == null) continue;
                if (r.gameObject.name.StartsWith("UICustomizer")) continue;
                var b = r.bounds;
                // Renderers with near-zero size are left out, so they cannot stretch the box
                // toward their pivot.
                if (b.size.sqrMagnitude > 0.0000001f)
                {
                    if (!found) { bounds = b; found = true; }
                    else bounds.Encapsulate(b);
                }
            }

            var rects = transform.GetComponentsInChildren<RectTransform>(true);
            for (var i = 0; i < rects.Length; i++)
            {
                var rt = rects[i];
                if (rt == null) continue;
                if (rt.gameObject.name.StartsWith("UICustomizer")) continue;
                var corners = new UnityEngine.Vector3[4];
                rt.GetWorldCorners(corners);
                // Rect corners are added even when the rect has zero size, because each corner is
                // a point rather than a box.
                for (var c = 0; c < corners.Length; c++)
                {
                    if (!found) { bounds = new Bounds(corners[c], UnityEngine.Vector3.zero); found = true; }
                    else bounds.Encapsulate(corners[c]);
                }
            }

            // Colliders are not filtered by the "UICustomizer" prefix, unlike renderers and rects.
            var cols2 = transform.GetComponentsInChildren<Collider2D>(true);
            for (var i = 0; i < cols2.Length; i++)
            {
                var c = cols2[i];
                if (c == null) continue;
                var b = c.bounds;
                if (b.size.sqrMagnitude > 0.0000001f)
                {
                    if (!found) { bounds = b; found = true; }
                    else bounds.Encapsulate(b);
                }
            }

            var cols = transform.GetComponentsInChildren<Collider>(true);
            for (var i = 0; i < cols.Length; i++)
            {
                var c = cols[i];
                if (c == null) continue;
                var b = c.bounds;
                if (b.size.sqrMagnitude > 0.0000001f)
                {
                    if (!found) { bounds = b; found = true; }
                    else bounds.Encapsulate(b);
                }
            }

            // When nothing is found, a 0.4 by 0.4 by 0.05 box around the transform position is
            // used, so callers always get a usable area.
            if (!found)
                bounds = new Bounds(transform.position, new UnityEngine.Vector3(0.4f, 0.4f, 0.05f));

            // Width and height are floored at 0.01. Example: a lone zero-width rect gives size x
            // 0, which becomes 0.01, so hit tests and outlines never collapse to a line.
            if (bounds.size.x < 0.01f) bounds.size = new UnityEngine.Vector3(0.01f, bounds.size.y, bounds.size.z);
            if (bounds.size.y < 0.01f) bounds.size = new UnityEngine.Vector3(bounds.size.x, 0.01f, bounds.size.z);
            return bounds;
        }

        /// <summary>
        /// Like GetWorldBounds, but it counts only visible parts: active renderers and active,
        /// enabled UI Graphics. Colliders and bare rects are ignored, so an invisible hitbox does
        /// not enlarge it.
        /// </summary>
        public Bounds GetVisualBounds()
        {
            var found = false;
            var bounds = new Bounds(transform.position, UnityEngine.Vector3.zero);

            var renderers = transform.GetComponentsInChildren<Renderer>(true);
            for (var i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                if (r == null || !r.gameObject.activeInHierarchy) continue;
                if (r.gameObject.name.StartsWith("UICustomizer")) continue;
                var b = r.bounds;
                if (b.size.sqrMagnitude > 0.0000001f)
                {
                    if (!found) { bounds = b; found = true; }
                    else bounds.Encapsulate(b);
                }
            }

            var graphics = transform.GetComponentsInChildren<Graphic>(true);
            for (var i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                // isActiveAndEnabled drops disabled graphics as well as inactive objects, which is
                // stricter than the renderer check above.
                if (g == null || !g.isActiveAndEnabled) continue;
                if (g.gameObject.name.StartsWith("UICustomizer")) continue;
                var rt = g.rectTransform;
                if (rt == null) continue;
                var corners = new UnityEngine.Vector3[4];
                rt.GetWorldCorners(corners);
                for (var c = 0; c < corners.Length; c++)
                {
                    if (!found) { bounds = new Bounds(corners[c], UnityEngine.Vector3.zero); found = true; }
                    else bounds.Encapsulate(corners[c]);
                }
            }

            // Uses the same fallback box and the same 0.01 floor as GetWorldBounds.
            if (!found)
                bounds = new Bounds(transform.position, new Vector3(0.4f, 0.4f, 0.05f));

            if (bounds.size.x < 0.01f) bounds.size = new Vector3(0.01f, bounds.size.y, bounds.size.z);
            if (bounds.size.y < 0.01f) bounds.size = new Vector3(bounds.size.x, 0.01f, bounds.size.z);
            return bounds;
        }

        /// <summary>True hitbox from BoxCollider2D (vanilla clickable logic). Returns false if none.</summary>
        public bool TryGetHitboxBounds(out Bounds bounds)
        {
            var found = false;
            bounds = new Bounds(transform.position, UnityEngine.Vector3.zero);
            var boxes = transform.GetComponentsInChildren<BoxCollider2D>(true);
            for (var i = 0; i < boxes.Length; i++)
            {
                var b2 = boxes[i];
                if (b2 == null) continue;
                // Disabled boxes and boxes on inactive objects are skipped, so only colliders that
                // can currently take clicks count.
                if (!b2.enabled) continue;
                if (!b2.gameObject.activeInHierarchy) continue;
                var b = b2.bounds;
                // Degenerate boxes are skipped; when every box is skipped the method returns false
                // and bounds stays a zero-size box at the transform position.
                if (b.size.sqrMagnitude <= 0.0000001f) continue;
                if (!found) { bounds = b; found = true; }
                else bounds.Encapsulate(b);
            }
            return found;
        }

        public bool Contains(UnityEngine.Vector3 world)
        {
            // The bounds are rebuilt from component scans on every call, and z is ignored, so this
            // is a 2D test on the XY plane.
            var b = GetWorldBounds();
            return world.x >= b.min.x && world.x <= b.max.x
                && world.y >= b.min.y && world.y <= b.max.y;
        }

        /// <summary>Sorting layer index this target draws on (higher = in front).</summary>
        public int GetSortingLayerIndex()
        {
            int idx;
            int order;
            GetTopSorting(out idx, out order);
            return idx;
        }

        /// <summary>Topmost sorting layer and order among target renderers (ignores our boxes).</summary>
        public void GetTopSorting(out int layerIndex, out int order)
        {
            // Both outputs stay 0 when the target has no qualifying sprite or canvas, which
            // matches layer index 0 and order 0.
            layerIndex = 0;
            order = 0;
            var found = false;

            var sprites = transform.GetComponentsInChildren<SpriteRenderer>(true);
            for (var i = 0; i < sprites.Length; i++)
            {
                var sr = sprites[i];
                if (sr == null) continue;
                if (sr.gameObject.name.StartsWith("UICustomizer")) continue;
                var l = SortingLayerUtil.GetIndex(sr.sortingLayerID);
                // The layer index decides first and sortingOrder only breaks ties. Example: sprite
                // (layer 1, order 5) then canvas (layer 1, order 3) keeps (1,5); a canvas at
                // (2,-10) would replace it.
                if (!found || l > layerIndex || (l == layerIndex && sr.sortingOrder > order))
                {
                    layerIndex = l;
                    order = sr.sortingOrder;
                    found = true;
                }
            }

            var canvases = transform.GetComponentsInChildren<Canvas>(true);
            for (var i = 0; i < canvases.Length; i++)
            {
                var c = canvases[i];
                if (c == null) continue;
                if (c.gameObject.name.StartsWith("UICustomizer")) continue;
                // Only world-space canvases take part; other render modes are skipped.
                if (c.renderMode != RenderMode.WorldSpace) continue;
                var l = SortingLayerUtil.GetIndex(c.sortingLayerID);
                if (!found || l > layerIndex || (l == layerIndex && c.sortingOrder > order))
                {
                    layerIndex = l;
                    order = c.sortingOrder;
                    found = true;
                }
            }
        }

        public List<SpriteRenderer> GetSpriteRenderersForTint()
        {
            var list = new List<SpriteRenderer>();
            // Cards tint only the SpriteRenderer on their own root object; child sprites are left
            // out.
            if (card != null)
            {
                var sr = transform.GetComponent<SpriteRenderer>();
                if (sr != null) list.Add(sr);
                return list;
            }
            // Other targets tint every child sprite, including those on inactive objects, so
            // hidden parts match once they appear.
            var arr = transform.GetComponentsInChildren<SpriteRenderer>(true);
            for (var i = 0; i < arr.Length; i++)
            {
                var sr = arr[i];
                if (sr == null) continue;
                if (sr.gameObject.name.StartsWith("UICustomizer")) continue;
                list.Add(sr);
            }
            return list;
        }

        /// <summary>UI graphics to tint (none for cards).</summary>
        public List<Graphic> GetGraphicsForTint()
        {
            var list = new List<Graphic>();
            // Cards return an empty list so that only their root sprite is tinted.
            if (card != null) return list;
            var arr = transform.GetComponentsInChildren<Graphic>(true);
            for (var i = 0; i < arr.Length; i++)
            {
                var g = arr[i];
                if (g == null) continue;
                if (g.gameObject.name.StartsWith("UICustomizer")) continue;
                list.Add(g);
            }
            return list;
        }
    }

    public static class SortingLayerUtil
    {
        /// <summary>
        /// Returns the layer's position in SortingLayer.layers, which is the order layers draw in.
        /// An unknown id returns 0 and so is treated like the first layer.
        /// </summary>
        public static int GetIndex(int layerId)
        {
            var layers = SortingLayer.layers;
            for (var i = 0; i < layers.Length; i++)
                if (layers[i].id == layerId) return i;
            return 0;
        }

        public static int GetId(int index)
        {
            var layers = SortingLayer.layers;
            if (layers.Length == 0) return 0;
            // The index is clamped into range. Example: index 7 with three layers gives
            // layers[2].id, and -1 gives layers[0].id; with no layers the result is 0.
            if (index < 0) index = 0;
            if (index >= layers.Length) index = layers.Length - 1;
            return layers[index].id;
        }

        public static bool IsLowestOrEqual(int layerA, int layerB)
        {
            // Compares by draw position, not by raw id, since ids do not follow layer order;
            // unknown ids count as index 0.
            return GetIndex(layerA) <= GetIndex(layerB);
        }
    }

    public static class TargetScanner
    {
        /// <summary>
        /// Builds the target list for the active scene and returns it sorted by display label.
        /// </summary>
        public static List<MenuTarget> Scan()
        {
            var list = new List<MenuTarget>();
            var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            var sceneName = scene.name;

            // FindObjectsOfTypeAll also returns inactive objects and objects outside any scene, so
            // the loop keeps only active objects that belong to the active scene.
            var components = UnityEngine.Resources.FindObjectsOfTypeAll<MainInputInteractable>();
            var seen = new Dictionary<string, MenuTarget>();

            for (var i = 0; i < components.Length; i++)
            {
                var comp = components[i];
                if (comp == null) continue;
                var go = comp.gameObject;
                if (go == null || go.scene != scene || !go.activeInHierarchy) continue;
                if (go.name.StartsWith("UICustomizer")) continue;

                var path = PathUtil.GetPath(comp.transform);
                // Per-scene filtering relies on the hierarchy path, so the path must be computed
                // before the MenuTarget is created.
                if (!IsAllowed(sceneName, comp, path)) continue;

                var t = new MenuTarget();
                t.interactable = comp;
                t.slottable = comp as SlottableUIElement;
                t.card = comp as MenuCard;
                t.transform = comp.transform;
                t.path = path;
                t.display = BuildDisplay(t);
                // The key depends on card and path, so it must be built after those fields are
                // set.
                t.key = BuildKey(t);

                MenuTarget existing;
                // Later objects whose key is already taken are never added to the list again; only
                // the dictionary entry can change.
                if (seen.TryGetValue(t.key, out existing))
                {
                    if (!existing.Active && t.Active)
                    {
                        seen[t.key] = t;
                    }
                    continue;
                }

                seen[t.key] = t;
                list.Add(t);
            }

            // Add visual-only containers (titles, footers) under the main menu root.
            var menuRoot = FindMenuRoot(scene, sceneName);
            if (menuRoot != null)
            {
                // Exclude anything nested under an interactable already in the list.
                var interactiveRoots = new List<UnityEngine.Transform>();
                // The transforms of interactables found so far; any title-like object inside them
                // is handled through its interactable.
                for (var i = 0; i < list.Count; i++)
                    interactiveRoots.Add(list[i].transform);

                var all = UnityEngine.Resources.FindObjectsOfTypeAll<UnityEngine.Transform>();
                for (var i = 0; i < all.Length; i++)
                {
                    var tr = all[i];
                    if (tr == null) continue;
                    var go = tr.gameObject;
                    if (go == null || go.scene != scene) continue;
                    if (go.name.StartsWith("UICustomizer")) continue;
                    if (!go.activeInHierarchy) continue;
                    // Keeps only the root and objects beneath it, so identically named objects
                    // elsewhere in the scene are ignored.
                    if (!tr.IsChildOf(menuRoot) && tr != menuRoot) continue;
                    if (!IsTitleLike(go.name)) continue;

                    // Already reachable via an interactable → skip
                    if (tr.GetComponent<MainInputInteractable>() != null) continue;
                    if (IsDescendantOfAny(tr, interactiveRoots)) continue;
                    // Skip nested title-like wrappers (keep only the outermost)
                    if (HasTitleLikeAncestor(tr, menuRoot)) continue;

                    var path = PathUtil.GetPath(tr);
                    var key = "visual:" + path;
                    // The "visual:" prefix cannot match card or path keys, so this only filters
                    // visual containers that repeat the same path.
                    if (seen.ContainsKey(key)) continue;

                    var t = new MenuTarget();
                    t.interactable = null;
                    t.slottable = null;
                    t.card = null;
                    t.transform = tr;
                    t.path = path;
                    t.key = key;
                    t.isVisual = true;
                    // The display label is a fixed prefix plus the trimmed path.
                    t.display = "[界面] " + TrimPath(path);
                    seen[key] = t;
                    list.Add(t);
                }
            }

            // OrdinalIgnoreCase gives a stable order by label, regardless of case and culture.
            list.Sort(delegate(MenuTarget a, MenuTarget b) {
                return string.Compare(a.display, b.display, System.StringComparison.OrdinalIgnoreCase);
            });

            return list;
        }

        /// <summary>
        /// Decides per scene which interactables become targets, using the object's type and its
        /// hierarchy path.
        /// </summary>
        private static bool IsAllowed(string sceneName, MainInputInteractable comp, string path)
        {
            if (sceneName == "Start")
            {
                // On Start only the main start menu counts, and the Options, Collection and
                // DeckBuilding sub-screens are excluded.
                if (!path.StartsWith("StartScreen/StartMenu/", System.StringComparison.Ordinal))
                    return false;
                if (path.IndexOf("OptionsUI", System.StringComparison.Ordinal) >= 0) return false;
                if (path.IndexOf("CollectionUI", System.StringComparison.Ordinal) >= 0) return false;
                if (path.IndexOf("DeckBuildingUI", System.StringComparison.Ordinal) >= 0) return false;
                return true;
            }

            if (sceneName == "Ascension_Configure")
            {
                // On Ascension_Configure the object must be under Screens/ and must be an
                // AscensionMenuInteractable; all other types are rejected.
                if (!path.StartsWith("Screens/", System.StringComparison.Ordinal))
                    return false;
                return comp is AscensionMenuInteractable;
            }

            // Other scenes: only active menu buttons
            if (!comp.gameObject.activeInHierarchy) return false;
            if (comp is MenuCard || comp is AscensionMenuInteractable) return true;
            // In any other scene, a case-insensitive path check applies. Example:
            // "Pause/MenuButtons/Resume" is accepted, while "Pause/MenuOptions/Back" is rejected
            // because it contains "Options".
            if (path.IndexOf("Menu", System.StringComparison.OrdinalIgnoreCase) >= 0
                && path.IndexOf("Collection", System.StringComparison.OrdinalIgnoreCase) < 0
                && path.IndexOf("Options", System.StringComparison.OrdinalIgnoreCase) < 0) return true;
            return false;
        }

        private static string BuildKey(MenuTarget t)
        {
            // Cards are keyed by their action instead of their path, so two cards with the same
            // action share one key and only the first is listed.
            if (t.card != null)
                return "card:" + t.card.MenuAction;
            return "path:" + t.path;
        }

        private static string BuildDisplay(MenuTarget t)
        {
            if (t.card != null)
                return t.transform.gameObject.name + " [" + t.card.MenuAction + "]";
            return TrimPath(t.path);
        }

        private static string TrimPath(string p)
        {
            // Only one prefix is removed, and StartMenu is tested before plain StartScreen so the
            // longer prefix wins.
            if (p.StartsWith("Screens/", System.StringComparison.Ordinal)) p = p.Substring("Screens/".Length);
            else if (p.StartsWith("StartScreen/StartMenu/", System.StringComparison.Ordinal)) p = p.Substring("StartScreen/StartMenu/".Length);
            else if (p.StartsWith("StartScreen/", System.StringComparison.Ordinal)) p = p.Substring("StartScreen/".Length);
            // Long paths keep their last 52 characters. Example: a 60-character path drops its
            // first 8, keeping the object name at the end.
            if (p.Length > 52) p = p.Substring(p.Length - 52);
            return p;
        }

        private static UnityEngine.Transform FindMenuRoot(UnityEngine.SceneManagement.Scene scene, string sceneName)
        {
            // Only these two scenes have a known root name; any other scene returns null.
            var rootName = sceneName == "Start" ? "StartScreen" : sceneName == "Ascension_Configure" ? "Screens" : null;
            if (rootName == null) return null;
            var roots = scene.GetRootGameObjects();
            for (var i = 0; i < roots.Length; i++)
            {
                if (roots[i] != null && roots[i].name == rootName)
                    return roots[i].transform;
            }
            return null;
        }

        private static bool IsTitleLike(string name)
        {
            // The match is case-insensitive and looks for substrings, so names such as "Subtitle"
            // or "LabelText" also count.
            var n = name.ToLowerInvariant();
            return n.IndexOf("title", System.StringComparison.Ordinal) >= 0
                || n.IndexOf("header", System.StringComparison.Ordinal) >= 0
                || n.IndexOf("footer", System.StringComparison.Ordinal) >= 0
                || n.IndexOf("logo", System.StringComparison.Ordinal) >= 0
                || n.IndexOf("banner", System.StringComparison.Ordinal) >= 0
                || n.IndexOf("label", System.StringComparison.Ordinal) >= 0
                || n.IndexOf("heading", System.StringComparison.Ordinal) >= 0;
        }

        /// <summary>True if any ancestor below root is title-like.</summary>
        private static bool HasTitleLikeAncestor(UnityEngine.Transform tr, UnityEngine.Transform root)
        {
            // The root itself is never tested, so a title-like root does not hide its children.
            var p = tr.parent;
            var guard = 0;
            // The guard stops the climb after 64 parents, which bounds the walk on very deep
            // hierarchies.
            while (p != null && guard++ < 64)
            {
                if (p == root) return false;
                if (IsTitleLike(p.name)) return true;
                p = p.parent;
            }
            return false;
        }

        private static bool IsDescendantOfAny(UnityEngine.Transform tr, System.Collections.Generic.List<UnityEngine.Transform> roots)
        {
            for (var i = 0; i < roots.Count; i++)
            {
                var r = roots[i];
                if (r == null) continue;
                // Matches the root itself as well as anything beneath it; null entries are
                // skipped.
                if (tr == r || tr.IsChildOf(r)) return true;
            }
            return false;
        }
    }
}
