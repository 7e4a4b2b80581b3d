/*
 * Keeps saved per-scene overrides for menu buttons and backgrounds applied, and while edit mode is
 * on it turns mouse, keyboard and panel calls into edits of the selected button's ElementState. On
 * each scene load it clears its references and retries ApplySceneConfig several times; that method
 * scans targets with TargetScanner, matches them to saved states by key and attaches a UIOverride
 * to each match. Every edit runs in the same order: seed the state from the live value on first
 * touch, change the state, push it to the MenuTarget and its UIOverride, refresh the panel, then
 * MarkDirty. Saving is debounced through the dirty flag and is also forced on mouse release, focus
 * loss, pause, quit and leaving edit mode. Registered overrides are enforced again once per frame,
 * and OnGUI outlines the selected button and its hitbox.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using DiskCardGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace InscryptionUICustomizer
{
    /// <summary>
    /// Single component that holds all editor state. Its public methods are the entry points handed
    /// to the panel through panel.Build, and each one works on the current selection or on the
    /// scene config.
    /// </summary>
    public class UICustomizerManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and never cleared, so a later instance would replace this one as the
        /// published instance.
        /// </summary>
        public static UICustomizerManager Instance { get; private set; }

        /// <summary>
        /// True only between a successful EnterEdit and ExitEdit. Update reads it to route input
        /// and to exit when the active scene changes.
        /// </summary>
        private bool editing = false;
        /// <summary>
        /// Name of the scene captured at EnterEdit. Update compares it with the active scene every
        /// frame.
        /// </summary>
        private string sceneName = "";
        /// <summary>
        /// Config being edited. EnterEdit loads it, ReloadFromDisk replaces it and scene load
        /// clears it. Most edit methods return early while it is null.
        /// </summary>
        private SceneConfig sceneConfig;
        /// <summary>
        /// Latest TargetScanner result. selectedIndex indexes into this list, so the list is
        /// replaced only through paths that call Select afterwards.
        /// </summary>
        private List<MenuTarget> targets = new List<MenuTarget>();
        private MenuTarget selected;
        /// <summary>
        /// -1 means nothing is selected. Select always sets it together with selected.
        /// </summary>
        private int selectedIndex = -1;

        private GameObject editorCanvas;
        private UIEditorPanel panel;
        private GameObject createdEventSystem;
        /// <summary>
        /// The game's cursor component, found when edit mode starts. The two flags after it record
        /// its prior state so RestoreGameCursor can return it to exactly that state.
        /// </summary>
        private InteractionCursor gameCursor;
        private bool cursorWasEnabled;
        private bool cursorWasHidden;

        /// <summary>
        /// Last result of SceneBackground.Ensure. SetBackgroundAlpha changes it directly without a
        /// rebuild.
        /// </summary>
        private SceneBackground background;
        /// <summary>
        /// Set when a mouse press lands on a target and cleared on release. TryBeginHitboxResize
        /// also clears it, so a move and a resize never run together.
        /// </summary>
        private bool dragging = false;
        private bool hitboxResizing = false;
        private int hitboxEdge = -1; // 0 left,1 right,2 bottom,3 top
        /// <summary>
        /// World point and local position saved at mouse down. The drag then computes the new
        /// position from the total offset since the press, not frame by frame, so rounding does not
        /// pile up.
        /// </summary>
        private Vector3 dragStartWorld;
        private Vector3 dragStartLocal;
        /// <summary>
        /// dirty plus lastChangeTime form a debounce: Update saves once no change has arrived for
        /// 0.35 seconds.
        /// </summary>
        private bool dirty = false;
        private float lastChangeTime = 0f;
        /// <summary>
        /// The very old timestamp and the null cache together make the first uncached
        /// BackgroundFiles call read the disk.
        /// </summary>
        private float backgroundFilesCacheTime = -999f;
        private string[] backgroundFilesCache;
        /// <summary>
        /// A 1x1 white texture, tinted through GUI.color, that draws every outline and handle in
        /// OnGUI.
        /// </summary>
        private Texture2D whiteTexture;
        private GUIStyle outlineStyle;
        /// <summary>
        /// Overrides that EnforceLoop runs every frame. ApplyConfigToTargets clears and refills it,
        /// and EnsureOverride adds to it.
        /// </summary>
        private readonly List<UIOverride> enforcedOverrides = new List<UIOverride>();

        private void Awake()
        {
            // The sceneLoaded subscription is removed again in OnDestroy so a destroyed manager is
            // not called back.
            Instance = this;
            SceneManager.sceneLoaded += OnSceneLoaded;
            // A one-pixel texture with no mipmaps. HideAndDontSave keeps it out of scene saves and
            // scene unloads, so OnDestroy destroys it explicitly.
            whiteTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            whiteTexture.SetPixel(0, 0, Color.white);
            whiteTexture.Apply(false, false);
            whiteTexture.hideFlags = HideFlags.HideAndDontSave;
            outlineStyle = new GUIStyle();
            outlineStyle.normal.textColor = new Color(1f, 0.88f, 0.30f);
            outlineStyle.fontSize = 15;
            // Both coroutines run for the whole lifetime of this component. InitialApply covers
            // the scene that was already active before any sceneLoaded event.
            StartCoroutine(InitialApply());
            StartCoroutine(EnforceLoop());
        }

        /// <summary>
        /// Resumes at the end of every frame and calls Enforce on each registered override. This
        /// keeps saved values in force after other scripts change the same objects. A destroyed
        /// override compares equal to null through Unity's overloaded operator, so it is skipped.
        /// </summary>
        private IEnumerator EnforceLoop()
        {
            // One WaitForEndOfFrame instance is reused so the loop creates nothing new each frame.
            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            while (true)
            {
                yield return wait;
                for (int i = 0; i < enforcedOverrides.Count; i++)
                {
                    UIOverride o = enforcedOverrides[i];
                    if (o != null)
                    {
                        o.Enforce();
                    }
                }
            }
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            if (whiteTexture != null) Destroy(whiteTexture);
        }

        private void OnApplicationQuit()
        {
            // Saves on quit whenever a config is loaded, even if dirty is false.
            if (sceneConfig != null) ConfigStore.Save(sceneConfig);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            // Losing focus or pausing flushes pending changes at once instead of waiting for the
            // debounce.
            if (!hasFocus && dirty) SaveNow();
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused && dirty) SaveNow();
        }

        private void Update()
        {
            // The toggle key comes from the plugin's config entry, so it is read again every frame
            // and a changed setting takes effect without a restart.
            if (Input.GetKeyDown(UICustomizerPlugin.Instance.ToggleKey.Value))
            {
                ToggleEdit();
            }

            if (editing)
            {
                // If the scene changed under the editor, the old selection and targets refer to
                // the previous scene. Edit mode is left, with a save, before any input touches
                // them.
                if (SceneManager.GetActiveScene().name != sceneName)
                {
                    ExitEdit(true);
                    return;
                }
                HandleEditingInput();
            }

            // Debounced save. With a change at time 10.0, the first frame after 10.35 writes the
            // config, and each further change moves that deadline.
            if (dirty && Time.unscaledTime - lastChangeTime > 0.35f)
            {
                SaveNow();
            }
        }

        /// <summary>
        /// Applies the saved config three times, at about 0.5, 2.0 and 4.5 seconds after start, so
        /// buttons created after the first pass are still matched.
        /// </summary>
        private IEnumerator InitialApply()
        {
            yield return new WaitForSecondsRealtime(0.5f);
            ApplySceneConfig(SceneManager.GetActiveScene().name);
            yield return new WaitForSecondsRealtime(1.5f);
            ApplySceneConfig(SceneManager.GetActiveScene().name);
            yield return new WaitForSecondsRealtime(2.5f);
            ApplySceneConfig(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Drops every reference into the old scene before the new one is applied. Editing is ended
        /// with a save first so edits made in the old scene are kept.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (editing) ExitEdit(true);
            background = null;
            targets.Clear();
            selected = null;
            selectedIndex = -1;
            sceneConfig = null;
            dragging = false;
            StartCoroutine(ApplySceneDelayed(scene.name));
        }

        /// <summary>
        /// Retries at about 0.4, 1.6 and 4.1 seconds after the load. Coroutines from earlier loads
        /// are not stopped, so each step checks that the scene it was started for is still active
        /// before applying.
        /// </summary>
        private IEnumerator ApplySceneDelayed(string name)
        {
            yield return new WaitForSecondsRealtime(0.4f);
            if (SceneManager.GetActiveScene().name == name) ApplySceneConfig(name);
            yield return new WaitForSecondsRealtime(1.2f);
            if (SceneManager.GetActiveScene().name == name) ApplySceneConfig(name);
            yield return new WaitForSecondsRealtime(2.5f);
            if (SceneManager.GetActiveScene().name == name) ApplySceneConfig(name);
        }

        private void ApplySceneConfig(string name)
        {
            // Skips scenes with no saved elements and no background before any scan runs, so
            // scenes that were never customised cost nothing.
            if (string.IsNullOrEmpty(name)) return;
            if (SceneManager.GetActiveScene().name != name) return;
            SceneConfig cfg = ConfigStore.Get(name);
            bool hasElements = cfg != null && cfg.elements != null && cfg.elements.Count > 0;
            bool hasBackground = cfg != null && (!string.IsNullOrEmpty(cfg.background) || cfg.backgroundParticles);
            if (!hasElements && !hasBackground) return;

            List<MenuTarget> found = TargetScanner.Scan();
            ApplyConfigToTargets(found, cfg);
            // Applying rescans targets. While editing this scene, the editor's own list is rebuilt
            // too, keeping the selection by key, so it does not point at stale entries.
            if (editing && name == sceneName)
            {
                RefreshTargets(true);
            }
        }

        /// <summary>
        /// Rebuilds the enforced set from scratch. Each saved state is matched to a scanned target
        /// by key, an override is attached or reused for it, and overrides on targets without a
        /// saved state are reset and removed.
        /// </summary>
        private void ApplyConfigToTargets(List<MenuTarget> found, SceneConfig cfg)
        {
            if (cfg == null) return;
            enforcedOverrides.Clear();

            // When the scan returns several targets with the same key, the first one wins and the
            // rest receive no override from this pass.
            Dictionary<string, MenuTarget> byKey = new Dictionary<string, MenuTarget>();
            for (int i = 0; i < found.Count; i++)
            {
                if (found[i] != null && !byKey.ContainsKey(found[i].key)) byKey[found[i].key] = found[i];
            }

            int matched = 0;
            HashSet<string> appliedKeys = new HashSet<string>();
            for (int i = 0; i < cfg.elements.Count; i++)
            {
                ElementState state = cfg.elements[i];
                if (state == null || string.IsNullOrEmpty(state.key)) continue;
                MenuTarget target;
                if (byKey.TryGetValue(state.key, out target))
                {
                    appliedKeys.Add(state.key);
                    UIOverride o = EnsureOverride(target, state);
                    if (!enforcedOverrides.Contains(o)) enforcedOverrides.Add(o);
                    matched++;
                }
            }

            // Targets whose key has no saved state lose any override left from an earlier apply.
            // ResetToBase runs before Destroy because Destroy only takes effect at the end of the
            // frame.
            for (int i = 0; i < found.Count; i++)
            {
                MenuTarget t = found[i];
                if (t == null) continue;
                UIOverride existing = t.transform.GetComponent<UIOverride>();
                if (existing != null && !appliedKeys.Contains(t.key))
                {
                    existing.ResetToBase();
                    UnityEngine.Object.Destroy(existing);
                }
            }

            // The background is rebuilt from the same scan so it is placed against the current
            // targets.
            background = SceneBackground.Ensure(cfg, found);
            UICustomizerPlugin.Log.LogInfo("应用界面配置: 场景=" + cfg.scene + " 已应用按钮=" + matched + "/" + found.Count);
            UICustomizerPlugin.DebugLog("APPLY scene=" + cfg.scene + " applied=" + matched + "/" + found.Count + " background=" + cfg.background);
        }

        /// <summary>
        /// Reuses the UIOverride already on the object when there is one. Init runs every time, so
        /// the override always holds the state object passed in, and the override is registered for
        /// per-frame enforcement.
        /// </summary>
        private UIOverride EnsureOverride(MenuTarget t, ElementState state)
        {
            UIOverride o = t.transform.GetComponent<UIOverride>();
            if (o == null) o = t.transform.gameObject.AddComponent<UIOverride>();
            o.Init(t, state);
            if (!enforcedOverrides.Contains(o)) enforcedOverrides.Add(o);
            return o;
        }

        private void ToggleEdit()
        {
            if (editing) ExitEdit(true);
            else EnterEdit();
        }

        /// <summary>
        /// The cursor is switched off and the UI built before editing becomes true. If anything
        /// throws, the catch tears both down and leaves editing false, so the game is not left half
        /// in edit mode.
        /// </summary>
        private void EnterEdit()
        {
            if (editing) return;
            sceneName = SceneManager.GetActiveScene().name;
            sceneConfig = ConfigStore.Get(sceneName);
            try
            {
                DisableGameCursor();
                CreateEditorUI();
                editing = true;
                targets = TargetScanner.Scan();
                // The first target is selected by default. Select creates the state and override
                // for it.
                if (targets.Count > 0) Select(0);
                else
                {
                    selected = null;
                    selectedIndex = -1;
                    panel.ShowTarget(null, 0, 0, null);
                    panel.SetHint("当前场景没有找到可编辑的菜单按钮。\n你仍然可以在右侧编辑场景背景。\n按 F8 退出。");
                }
                // A fresh directory read is forced so the panel shows the current file count as
                // soon as it opens.
                string[] files = BackgroundFiles(true);
                panel.ShowBackground(sceneConfig, files.Length, CurrentBackgroundIndex(files));
                background = SceneBackground.Ensure(sceneConfig, targets);
                UICustomizerPlugin.Log.LogInfo("进入界面编辑模式，场景=" + sceneName + "，按钮数=" + targets.Count);
            }
            catch (Exception e)
            {
                UICustomizerPlugin.Log.LogError("进入编辑模式失败\n" + e);
                DestroyEditorUI();
                RestoreGameCursor();
                editing = false;
            }
        }

        /// <summary>
        /// Does nothing when not editing. The save happens before the UI is destroyed. The log line
        /// is written even when save is false.
        /// </summary>
        private void ExitEdit(bool save)
        {
            if (!editing) return;
            if (save) SaveNow();
            DestroyEditorUI();
            RestoreGameCursor();
            editing = false;
            dragging = false;
            UICustomizerPlugin.Log.LogInfo("退出界面编辑模式并保存。");
        }

        private void DisableGameCursor()
        {
            // The cursor state is recorded before it is changed so RestoreGameCursor can put back
            // only what was true before. The system cursor is shown and unlocked so the overlay
            // can be used with the mouse.
            gameCursor = UnityEngine.Object.FindObjectOfType<InteractionCursor>();
            if (gameCursor != null)
            {
                cursorWasEnabled = gameCursor.enabled;
                cursorWasHidden = !gameCursor.gameObject.activeSelf;
                gameCursor.SetEnabled(false);
                if (!cursorWasHidden) gameCursor.SetHidden(true);
            }
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        private void RestoreGameCursor()
        {
            // The cursor is shown again only if it was visible before, and enabled again only if
            // it was enabled. The reference is dropped so a second call does nothing.
            if (gameCursor != null)
            {
                if (!cursorWasHidden) gameCursor.SetHidden(false);
                if (cursorWasEnabled) gameCursor.SetEnabled(true);
                gameCursor = null;
            }
        }

        private void CreateEditorUI()
        {
            // Any previous overlay is destroyed first, so repeated calls never leave two canvases.
            DestroyEditorUI();
            editorCanvas = new GameObject("UICustomizer_EditorCanvas", typeof(RectTransform));
            Canvas canvas = editorCanvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A very high sorting order puts the overlay above the game's own screen-space
            // canvases.
            canvas.sortingOrder = 30000;
            CanvasScaler scaler = editorCanvas.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // The layout is authored at 1920x1080 and scaled halfway between width and height
            // matching, so it stays readable at other aspect ratios.
            scaler.matchWidthOrHeight = 0.5f;
            editorCanvas.AddComponent<GraphicRaycaster>();

            EventSystem existing = EventSystem.current;
            // uGUI needs an active EventSystem with an input module to receive clicks. A private
            // one is created only when none is usable. Only that created object is tracked for
            // destruction in DestroyEditorUI.
            if (existing == null || !existing.isActiveAndEnabled || !existing.enabled)
            {
                createdEventSystem = new GameObject("UICustomizer_EventSystem");
                createdEventSystem.AddComponent<EventSystem>();
                createdEventSystem.AddComponent<StandaloneInputModule>();
            }
            else
            {
                BaseInputModule module = existing.GetComponent<BaseInputModule>();
                if (module == null || !module.isActiveAndEnabled || !module.enabled)
                    existing.gameObject.AddComponent<StandaloneInputModule>();
            }

            // The panel lives on the canvas object, so destroying editorCanvas also destroys the
            // panel.
            panel = editorCanvas.AddComponent<UIEditorPanel>();
            panel.Build(this);
        }

        private void DestroyEditorUI()
        {
            if (editorCanvas != null)
            {
                UnityEngine.Object.Destroy(editorCanvas);
                editorCanvas = null;
            }
            panel = null;
            if (createdEventSystem != null)
            {
                UnityEngine.Object.Destroy(createdEventSystem);
                createdEventSystem = null;
            }
        }

        /// <summary>
        /// Rescans and tries to keep the same button selected by its key. If the key is gone, or
        /// keepSelection is false, the first target is selected.
        /// </summary>
        private void RefreshTargets(bool keepSelection)
        {
            string oldKey = selected != null ? selected.key : "";
            targets = TargetScanner.Scan();
            if (targets.Count == 0)
            {
                selected = null;
                selectedIndex = -1;
                if (panel != null) panel.ShowTarget(null, 0, 0, null);
                return;
            }
            int idx = 0;
            if (keepSelection && !string.IsNullOrEmpty(oldKey))
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    if (targets[i].key == oldKey) { idx = i; break; }
                }
            }
            Select(idx);
        }

        /// <summary>
        /// An out-of-range index clears the selection. A valid index gets its state created or
        /// found and an override attached right away, so even an unedited selection is enforced.
        /// </summary>
        private void Select(int index)
        {
            if (targets == null || index < 0 || index >= targets.Count)
            {
                selected = null;
                selectedIndex = -1;
                if (panel != null) panel.ShowTarget(null, 0, targets == null ? 0 : targets.Count, null);
                return;
            }
            selectedIndex = index;
            selected = targets[index];
            ElementState state = ConfigStore.FindOrCreate(sceneConfig, selected.key, selected.path);
            EnsureOverride(selected, state);
            if (panel != null) panel.ShowTarget(selected, selectedIndex, targets.Count, state);
            UICustomizerPlugin.Log.LogInfo("选中按钮: " + selected.display + "  键=" + selected.key);
        }

        /// <summary>
        /// Looks the state up through ConfigStore on every read instead of caching it. Returns null
        /// when nothing is selected or no config is loaded.
        /// </summary>
        private ElementState SelectedState
        {
            get
            {
                if (selected == null || sceneConfig == null) return null;
                return ConfigStore.FindOrCreate(sceneConfig, selected.key, selected.path);
            }
        }

        /// <summary>
        /// Adds the override lazily when the selected object has none. Stays null only when no
        /// state can be obtained.
        /// </summary>
        private UIOverride SelectedOverride
        {
            get
            {
                if (selected == null) return null;
                UIOverride o = selected.transform.GetComponent<UIOverride>();
                if (o == null)
                {
                    ElementState state = SelectedState;
                    if (state != null) o = EnsureOverride(selected, state);
                }
                return o;
            }
        }

        /// <summary>
        /// Wraps around: from index 0 it goes to the last target. With nothing selected (-1) it
        /// also lands on the last target.
        /// </summary>
        public void SelectPrev()
        {
            if (targets == null || targets.Count == 0) return;
            int next = selectedIndex - 1;
            if (next < 0) next = targets.Count - 1;
            Select(next);
        }

        /// <summary>
        /// Wraps past the end to 0. With nothing selected (-1) it starts at 0.
        /// </summary>
        public void SelectNext()
        {
            if (targets == null || targets.Count == 0) return;
            int next = selectedIndex + 1;
            if (next >= targets.Count) next = 0;
            Select(next);
        }

        public void SetSelectedPosX(float value)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            // On the first position edit both coordinates are seeded from the live position, so
            // setting X alone does not reset Y to zero.
            if (!s.hasPos)
            {
                Vector2 cur = selected.GetPosition();
                s.px = cur.x; s.py = cur.y; s.hasPos = true;
            }
            s.px = value;
            selected.SetPosition(s.px, s.py);
            UIOverride o = SelectedOverride;
            // The target and its override are both updated, so the per-frame enforcement does not
            // put the old value back.
            if (o != null) o.ApplyPosition(true);
            RefreshPanel();
            MarkDirty();
        }

        public void SetSelectedPosY(float value)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            if (!s.hasPos)
            {
                Vector2 cur = selected.GetPosition();
                s.px = cur.x; s.py = cur.y; s.hasPos = true;
            }
            s.py = value;
            selected.SetPosition(s.px, s.py);
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyPosition(true);
            RefreshPanel();
            MarkDirty();
        }

        public void SetSelectedScale(float value)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            // A uniform scale writes the same value to all three axes. The seed only matters for
            // marking the state as having a scale.
            if (!s.hasScale)
            {
                float cur = selected.GetScale();
                s.sx = cur; s.sy = cur; s.sz = cur; s.hasScale = true;
            }
            s.sx = value; s.sy = value; s.sz = value;
            selected.SetScale(value);
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyScale();
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// On the first scale edit all three axes are seeded from localScale so the other axes keep
        /// their current values. X is clamped to 0.05–5, and SetScaleXY applies X and Y only.
        /// </summary>
        public void SetSelectedScaleX(float value)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            if (!s.hasScale)
            {
                Vector3 cur = selected.transform.localScale;
                s.sx = cur.x; s.sy = cur.y; s.sz = cur.z; s.hasScale = true;
            }
            s.sx = Mathf.Clamp(value, 0.05f, 5f);
            selected.SetScaleXY(s.sx, s.sy);
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyScale();
            RefreshPanel();
            MarkDirty();
        }

        public void SetSelectedScaleY(float value)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            if (!s.hasScale)
            {
                Vector3 cur = selected.transform.localScale;
                s.sx = cur.x; s.sy = cur.y; s.sz = cur.z; s.hasScale = true;
            }
            s.sy = Mathf.Clamp(value, 0.05f, 5f);
            selected.SetScaleXY(s.sx, s.sy);
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyScale();
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// Parses with the invariant culture so "0.5" works on any system locale. Text that fails
        /// to parse, such as "0,5", only shows a hint and changes nothing.
        /// </summary>
        public void SetSelectedHitboxWidthText(string text)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            float v;
            if (!float.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
            {
                if (panel != null) panel.SetHint("请输入数字，例如 0.5 表示原来宽度的一半。");
                return;
            }
            // The first hitbox edit starts both multipliers at 1 so the other axis keeps its
            // original size.
            if (!s.hasHitbox) { s.hw = 1f; s.hh = 1f; s.hasHitbox = true; }
            s.hasFixedHitboxWidth = false; // 走倍率模式
            // Example: " 0.5 " trims and parses to 0.5, which halves the width. 25 is clamped to
            // 10.
            s.hw = Mathf.Clamp(v, 0.01f, 10f);
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyHitbox();
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// Switches width to an absolute size in world units, clamped to 0.01–20. The multiplier
        /// setters and edge dragging switch back to multiplier mode by clearing this flag.
        /// </summary>
        public void SetSelectedHitboxFixedWidthText(string text)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            float v;
            if (!float.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
            {
                if (panel != null) panel.SetHint("请输入数字，例如 2.0（整个界面宽约 4.8）。");
                return;
            }
            s.hasFixedHitboxWidth = true;
            s.fixedHitboxWidth = Mathf.Clamp(v, 0.01f, 20f);
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyHitbox();
            UICustomizerPlugin.DebugLog("HITBOX_FIXED_WIDTH key=" + selected.key + " width=" + s.fixedHitboxWidth);
            RefreshPanel();
            MarkDirty();
        }

        public void SetSelectedHitboxFixedHeightText(string text)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            float v;
            if (!float.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
            {
                if (panel != null) panel.SetHint("请输入数字，例如 0.5。");
                return;
            }
            s.hasFixedHitboxHeight = true;
            s.fixedHitboxHeight = Mathf.Clamp(v, 0.01f, 20f);
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyHitbox();
            UICustomizerPlugin.DebugLog("HITBOX_FIXED_HEIGHT key=" + selected.key + " height=" + s.fixedHitboxHeight);
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// Returns (-1, -1) when there is no selection or no hitbox bounds, so a caller can tell
        /// that apart from a real size.
        /// </summary>
        public Vector2 GetSelectedHitboxWorldSize()
        {
            if (selected == null) return new Vector2(-1f, -1f);
            Bounds b;
            if (!selected.TryGetHitboxBounds(out b)) return new Vector2(-1f, -1f);
            return new Vector2(b.size.x, b.size.y);
        }

        public void SetSelectedHitboxW(float value)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            if (!s.hasHitbox) { s.hw = 1f; s.hh = 1f; s.hasHitbox = true; }
            s.hasFixedHitboxWidth = false; // 走倍率模式
            s.hw = Mathf.Clamp(value, 0.01f, 10f);
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyHitbox();
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// Height multipliers are clamped to 0.05–3, a narrower range than the 0.01–10 used for
        /// width.
        /// </summary>
        public void SetSelectedHitboxH(float value)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            if (!s.hasHitbox) { s.hw = 1f; s.hh = 1f; s.hasHitbox = true; }
            s.hasFixedHitboxHeight = false;
            s.hh = Mathf.Clamp(value, 0.05f, 3f);
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyHitbox();
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// A negative channel means "leave unchanged". For example, SetSelectedTint(-1, -1, -1,
        /// 0.5) changes only alpha. The first tint starts from opaque white so channels left
        /// unchanged do not become zero.
        /// </summary>
        public void SetSelectedTint(float r, float g, float b, float a)
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            if (!s.hasTint)
            {
                s.cr = 1f; s.cg = 1f; s.cb = 1f; s.ca = 1f;
                s.hasTint = true;
            }
            if (r >= 0f) s.cr = r;
            if (g >= 0f) s.cg = g;
            if (b >= 0f) s.cb = b;
            if (a >= 0f) s.ca = a;
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyTint();
            UICustomizerPlugin.DebugLog("TINT scene=" + sceneName + " key=" + selected.key + " hasTint=" + s.hasTint + " rgba=" + s.cr + "," + s.cg + "," + s.cb + "," + s.ca);
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// Presets always force full opacity.
        /// </summary>
        public void SetSelectedTintPreset(float r, float g, float b)
        {
            SetSelectedTint(r, g, b, 1f);
        }

        /// <summary>
        /// Clears the flag and also stores white so a later tint edit starts clean. ApplyTint then
        /// sees an untinted state.
        /// </summary>
        public void ResetSelectedTint()
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            s.hasTint = false;
            s.cr = 1f; s.cg = 1f; s.cb = 1f; s.ca = 1f;
            UIOverride o = SelectedOverride;
            if (o != null) o.ApplyTint();
            UICustomizerPlugin.DebugLog("TINT_RESET key=" + selected.key);
            RefreshPanel();
            MarkDirty();
        }

        public void ToggleSelectedParticles()
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            s.particles = !s.particles;
            UIOverride o = SelectedOverride;
            // The override is forced to exist before ApplyParticles runs on it.
            if (o == null) o = EnsureOverride(selected, s);
            o.ApplyParticles();
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// Background flags live on the scene config, not on a button, so these toggles work even
        /// with no selection. Each one rebuilds the background to show the change.
        /// </summary>
        public void ToggleBackgroundParticles()
        {
            if (sceneConfig == null) return;
            sceneConfig.backgroundParticles = !sceneConfig.backgroundParticles;
            RebuildBackground();
            RefreshPanel();
            MarkDirty();
        }

        public void ToggleBackgroundCover()
        {
            if (sceneConfig == null) return;
            sceneConfig.backgroundCover = !sceneConfig.backgroundCover;
            RebuildBackground();
            RefreshPanel();
            MarkDirty();
        }

        public void ToggleBackgroundVisible()
        {
            if (sceneConfig == null) return;
            sceneConfig.backgroundHidden = !sceneConfig.backgroundHidden;
            RebuildBackground();
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// Clamped to 0–1 and pushed to the live background without a rebuild, so slider drags stay
        /// cheap. The panel is not refreshed here.
        /// </summary>
        public void SetBackgroundAlpha(float value)
        {
            if (sceneConfig == null) return;
            sceneConfig.backgroundAlpha = Mathf.Clamp01(value);
            if (background != null) background.SetAlpha(sceneConfig.backgroundAlpha);
            MarkDirty();
        }

        /// <summary>
        /// Finds the current file by name, ignoring case, and steps through the sorted list. When
        /// the saved name is not in the list, a forward step picks the first file and a backward
        /// step the last.
        /// </summary>
        public void CycleBackground(int direction)
        {
            if (sceneConfig == null) return;
            string[] files = BackgroundFiles(true);
            if (files.Length == 0)
            {
                if (panel != null)
                    panel.SetHint("背景文件夹是空的。\n请把 PNG/JPG/GIF 放进：\n" + UICustomizerPlugin.BackgroundDirectory + "\n然后点“下一张”。");
                return;
            }
            int current = -1;
            for (int i = 0; i < files.Length; i++)
            {
                if (string.Equals(Path.GetFileName(files[i]), sceneConfig.background, StringComparison.OrdinalIgnoreCase))
                {
                    current = i;
                    break;
                }
            }
            int next;
            if (current < 0) next = direction >= 0 ? 0 : files.Length - 1;
            else next = (current + direction + files.Length) % files.Length;
            // Only the file name is stored, not the full path, so the lookup always goes through
            // the background folder.
            sceneConfig.background = Path.GetFileName(files[next]);
            sceneConfig.backgroundUserCleared = false;
            RebuildBackground();
            RefreshPanel();
            MarkDirty();
        }

        public void ClearBackground()
        {
            if (sceneConfig == null) return;
            // Clearing also turns off background particles and records that the user removed the
            // background on purpose.
            sceneConfig.background = "";
            sceneConfig.backgroundParticles = false;
            sceneConfig.backgroundUserCleared = true;
            RebuildBackground();
            RefreshPanel();
            MarkDirty();
        }

        public void OpenBackgroundFolder()
        {
            try
            {
                string folder = UICustomizerPlugin.BackgroundDirectory;
                // Backslashes are turned into forward slashes to build a file URL. Failures are
                // only logged because opening the folder is optional.
                Application.OpenURL("file:///" + folder.Replace("\\", "/"));
            }
            catch (Exception e)
            {
                UICustomizerPlugin.Log.LogWarning("打开背景文件夹失败: " + e.Message);
            }
        }

        public void RebuildBackground()
        {
            if (sceneConfig == null) return;
            background = SceneBackground.Ensure(sceneConfig, targets);
            if (panel != null)
            {
                // The cached listing is enough here. Callers that need a fresh listing force it
                // themselves.
                string[] files = BackgroundFiles();
                panel.ShowBackground(sceneConfig, files.Length, CurrentBackgroundIndex(files));
            }
        }

        public void SaveNow()
        {
            if (sceneConfig != null)
            {
                ConfigStore.Save(sceneConfig);
                UICustomizerPlugin.DebugLog("SAVE_NOW scene=" + sceneConfig.scene);
            }
            // dirty is cleared even when there is no config, so the debounce in Update does not
            // retry every frame.
            dirty = false;
        }

        public void RefreshTargetsNow()
        {
            if (!editing) return;
            RefreshTargets(true);
            if (panel != null)
            {
                string[] files = BackgroundFiles(true);
                panel.ShowBackground(sceneConfig, files.Length, CurrentBackgroundIndex(files));
            }
            UICustomizerPlugin.Log.LogInfo("已刷新菜单元素列表: " + (targets == null ? 0 : targets.Count));
        }

        /// <summary>
        /// Discards the in-memory config, reads it again from disk, rescans and reapplies. The old
        /// index is clamped to the new list, so a selection of -1 becomes 0.
        /// </summary>
        public void ReloadFromDisk()
        {
            if (sceneConfig == null) return;
            // Unsaved moves and scales are undone first; a reloaded state without them would
            // leave the element where the discarded edit put it.
            foreach (MenuTarget t in targets)
            {
                UIOverride old = t.transform.GetComponent<UIOverride>();
                if (old != null) old.ResetToBase();
            }
            ConfigStore.Reload(sceneName);
            sceneConfig = ConfigStore.Get(sceneName);
            targets = TargetScanner.Scan();
            ApplyConfigToTargets(targets, sceneConfig);
            if (targets.Count > 0) Select(Mathf.Clamp(selectedIndex, 0, targets.Count - 1));
            else panel.ShowTarget(null, 0, 0, null);
            RefreshPanel();
            UICustomizerPlugin.Log.LogInfo("已从磁盘重载界面配置: " + sceneName);
        }

        /// <summary>
        /// Returns the object to its base values through the override. The state is not cleared
        /// here, and MarkDirty schedules a save.
        /// </summary>
        public void ResetSelected()
        {
            ElementState s = SelectedState;
            if (s == null || selected == null) return;
            UIOverride o = SelectedOverride;
            if (o == null) o = EnsureOverride(selected, s);
            o.ResetToBase();
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// Resets every live override and every saved element state, rebuilds the background, then
        /// saves at once instead of waiting for the debounce.
        /// </summary>
        public void ResetAll()
        {
            if (sceneConfig == null) return;
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] == null) continue;
                UIOverride o = targets[i].transform.GetComponent<UIOverride>();
                if (o != null) o.ResetToBase();
            }
            for (int i = 0; i < sceneConfig.elements.Count; i++)
                ConfigStore.ResetState(sceneConfig.elements[i]);
            RebuildBackground();
            RefreshPanel();
            MarkDirty();
            SaveNow();
        }

        private void RefreshPanel()
        {
            if (panel == null) return;
            ElementState state = SelectedState;
            panel.ShowTarget(selected, selectedIndex, targets == null ? 0 : targets.Count, state);
            string[] files = BackgroundFiles();
            panel.ShowBackground(sceneConfig, files.Length, CurrentBackgroundIndex(files));
        }

        /// <summary>
        /// Returns the position of the saved background name in the given list, ignoring case.
        /// Returns -1 when none is saved or the name is not in the list.
        /// </summary>
        private int CurrentBackgroundIndex(string[] files)
        {
            if (sceneConfig == null || string.IsNullOrEmpty(sceneConfig.background) || files == null) return -1;
            for (int i = 0; i < files.Length; i++)
            {
                if (string.Equals(Path.GetFileName(files[i]), sceneConfig.background, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Numbers are 1-based, matching what the panel shows. "2" picks files[1]. Choosing a
        /// background also clears the cleared and hidden flags.
        /// </summary>
        public void SelectBackgroundByNumber(string text)
        {
            if (sceneConfig == null) return;
            string[] files = BackgroundFiles(true);
            if (files.Length == 0)
            {
                if (panel != null) panel.SetHint("背景文件夹是空的。\n请把 PNG/JPG/GIF 放进：\n" + UICustomizerPlugin.BackgroundDirectory);
                return;
            }
            int number;
            // Rejects text that is not an integer and numbers outside 1..count, showing the valid
            // range as a hint.
            if (!int.TryParse((text ?? "").Trim(), out number) || number < 1 || number > files.Length)
            {
                if (panel != null) panel.SetHint("请输入 1 到 " + files.Length + " 之间的编号。");
                return;
            }
            sceneConfig.background = Path.GetFileName(files[number - 1]);
            sceneConfig.backgroundUserCleared = false;
            sceneConfig.backgroundHidden = false;
            RebuildBackground();
            RefreshPanel();
            MarkDirty();
            UICustomizerPlugin.Log.LogInfo("按编号选择背景: " + sceneConfig.background);
        }

        /// <summary>
        /// Restarts the debounce window that Update checks.
        /// </summary>
        private void MarkDirty()
        {
            dirty = true;
            lastChangeTime = Time.unscaledTime;
        }

        /// <summary>
        /// Lists image files in the background folder, sorted case-insensitively so numbering and
        /// cycling stay stable. The result is cached for 1.5 seconds unless forceRefresh is set.
        /// </summary>
        private string[] BackgroundFiles(bool forceRefresh)
        {
            if (!forceRefresh && backgroundFilesCache != null && Time.unscaledTime - backgroundFilesCacheTime < 1.5f)
                return backgroundFilesCache;
            try
            {
                // A missing folder, or any error while reading it, yields an empty array that is
                // cached like a normal result, so callers never get null.
                if (!Directory.Exists(UICustomizerPlugin.BackgroundDirectory))
                {
                    backgroundFilesCache = new string[0];
                    backgroundFilesCacheTime = Time.unscaledTime;
                    return backgroundFilesCache;
                }
                string[] files = Directory.GetFiles(UICustomizerPlugin.BackgroundDirectory);
                List<string> list = new List<string>();
                for (int i = 0; i < files.Length; i++)
                {
                    // Only the extension is checked, ignoring case. The returned entries are full
                    // paths.
                    string ext = Path.GetExtension(files[i]).ToLowerInvariant();
                    if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".gif")
                        list.Add(files[i]);
                }
                list.Sort(StringComparer.OrdinalIgnoreCase);
                backgroundFilesCache = list.ToArray();
                backgroundFilesCacheTime = Time.unscaledTime;
                return backgroundFilesCache;
            }
            catch (Exception e)
            {
                UICustomizerPlugin.Log.LogWarning("读取背景目录失败: " + e.Message);
                backgroundFilesCache = new string[0];
                backgroundFilesCacheTime = Time.unscaledTime;
                return backgroundFilesCache;
            }
        }

        private string[] BackgroundFiles()
        {
            return BackgroundFiles(false);
        }

        /// <summary>
        /// The order matters. Escape exits first. Mouse release ends any drag and saves at once.
        /// Keyboard nudges run unless a text field has focus. Then, unless the pointer is over the
        /// panel, a hitbox resize is tried before a selection click.
        /// </summary>
        private void HandleEditingInput()
        {
            bool pointerOverUi = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ExitEdit(true);
                return;
            }

            // Release is handled before the pointer-over-UI check, so a drag that ends over the
            // panel still stops.
            if (Input.GetMouseButtonUp(0))
            {
                dragging = false;
                hitboxResizing = false;
                hitboxEdge = -1;
                if (dirty) SaveNow();
            }

            if (!IsTypingInInputField()) HandleKeyboardAdjust();

            // 点击范围拖拽
            if (pointerOverUi)
            {
                return;
            }
            if (selected != null && Input.GetMouseButtonDown(0))
            {
                // Grabbing an edge of the current hitbox takes priority over picking or dragging a
                // button under the cursor.
                if (TryBeginHitboxResize())
                    return;
            }
            if (hitboxResizing && Input.GetMouseButton(0))
            {
                UpdateHitboxResize();
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                // The mouse is projected onto a plane through the selected button, or through this
                // object when nothing is selected, so the hit test uses a sensible depth.
                Vector3 world = MouseWorld(selected != null ? selected.transform.position : transform.position);
                MenuTarget hit = FindTargetUnderPointer(world);
                if (hit != null)
                {
                    int idx = targets.IndexOf(hit);
                    if (idx >= 0) Select(idx);
                    dragging = true;
                    dragStartWorld = world;
                    ElementState state = SelectedState;
                    // The drag starts from the saved position when there is one, otherwise from
                    // the live local position, keeping the existing local z.
                    if (state != null && state.hasPos) dragStartLocal = new Vector3(state.px, state.py, selected.transform.localPosition.z);
                    else dragStartLocal = selected.transform.localPosition;
                }
            }

            if (dragging && Input.GetMouseButton(0) && selected != null)
            {
                // The plane passes through the drag start point at the button's depth, so the
                // world delta is purely in the screen plane.
                Vector3 worldNow = MouseWorld(new Vector3(dragStartWorld.x, dragStartWorld.y, selected.transform.position.z));
                Vector3 delta = worldNow - dragStartWorld;
                // The world delta is converted into the parent's space because px and py are
                // local. Under a parent scaled by 2, moving 1 world unit right gives a local x
                // change of 0.5.
                Vector3 localDelta = selected.transform.parent != null ? selected.transform.parent.InverseTransformVector(delta) : delta;
                ElementState state = SelectedState;
                if (state != null)
                {
                    state.hasPos = true;
                    state.px = dragStartLocal.x + localDelta.x;
                    state.py = dragStartLocal.y + localDelta.y;
                    selected.SetPosition(state.px, state.py);
                    UIOverride o = SelectedOverride;
                    if (o != null) o.ApplyPosition(true);
                    RefreshPanel();
                    MarkDirty();
                }
            }

            // Scaling with the wheel needs Ctrl. Shift limits it to X and Alt limits it to Y;
            // otherwise the scale is uniform, based on sx.
            float scroll = Input.mouseScrollDelta.y;
            if (Mathf.Abs(scroll) > 0.01f && selected != null && !IsTypingInInputField())
            {
                bool mod = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                if (mod)
                {
                    bool xOnly = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                    bool yOnly = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
                    // One wheel notch up gives 1.08 and one notch down gives 0.92. The result is
                    // clamped to 0.05–5.
                    float factor = 1f + scroll * 0.08f;
                    ElementState state = SelectedState;
                    if (state != null)
                    {
                        if (!state.hasScale)
                        {
                            Vector3 cur = selected.transform.localScale;
                            state.sx = cur.x; state.sy = cur.y; state.sz = cur.z; state.hasScale = true;
                        }
                        if (xOnly)
                        {
                            state.sx = Mathf.Clamp(state.sx * factor, 0.05f, 5f);
                            selected.SetScaleXY(state.sx, state.sy);
                        }
                        else if (yOnly)
                        {
                            state.sy = Mathf.Clamp(state.sy * factor, 0.05f, 5f);
                            selected.SetScaleXY(state.sx, state.sy);
                        }
                        else
                        {
                            float v = Mathf.Clamp(state.sx * factor, 0.05f, 5f);
                            state.sx = v; state.sy = v; state.sz = v;
                            selected.SetScale(v);
                        }
                        UIOverride o = SelectedOverride;
                        if (o != null) o.ApplyScale();
                        RefreshPanel(); MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Works in screen pixels with a bottom-left origin to match Input.mousePosition. The
        /// cursor must be within 8 pixels of an edge line and inside that edge's span. Left and
        /// right are checked first, so a corner counts as a side.
        /// </summary>
        private bool TryBeginHitboxResize()
        {
            if (selected == null) return false;
            Bounds hb;
            if (!selected.TryGetHitboxBounds(out hb)) return false;
            Camera cam = GetCamera();
            if (cam == null) return false;
            Rect screen;
            if (!GetScreenRect(hb, cam, false, out screen)) return false;
            Vector2 mouse = Input.mousePosition;
            // 只在拖动手柄附近的那条边上生效(鼠标要贴着那条边),避免挡住原界面点击
            float edgeMargin = 8f;
            bool nearY = mouse.y >= screen.yMin - edgeMargin && mouse.y <= screen.yMax + edgeMargin;
            bool nearX = mouse.x >= screen.xMin - edgeMargin && mouse.x <= screen.xMax + edgeMargin;
            int edge = -1;
            // Example: with a rect spanning x 100–300 and y 200–260, a mouse at (104, 230) is 4
            // pixels from xMin and inside the y span, so the left edge (0) is chosen.
            if (Mathf.Abs(mouse.x - screen.xMin) <= edgeMargin && nearY) edge = 0;
            else if (Mathf.Abs(mouse.x - screen.xMax) <= edgeMargin && nearY) edge = 1;
            else if (Mathf.Abs(mouse.y - screen.yMin) <= edgeMargin && nearX) edge = 2;
            else if (Mathf.Abs(mouse.y - screen.yMax) <= edgeMargin && nearX) edge = 3;
            if (edge < 0) return false;
            hitboxEdge = edge;
            hitboxResizing = true;
            // Any move drag is cancelled so resizing and moving never both apply.
            dragging = false;
            return true;
        }

        /// <summary>
        /// Sets the hitbox size symmetrically around its base center. Twice the mouse's distance
        /// from that center, in the button's local space, divided by the base size gives the
        /// multiplier, so either edge resizes both sides.
        /// </summary>
        private void UpdateHitboxResize()
        {
            if (selected == null) return;
            ElementState state = SelectedState;
            UIOverride o = SelectedOverride;
            if (state == null || o == null) return;
            Vector2 baseWH;
            Vector2 baseCenter;
            if (!o.TryGetPrimaryHitboxBase(out baseWH, out baseCenter)) return;

            Vector3 world = MouseWorld(selected.transform.position);
            Vector3 localPoint = selected.transform.InverseTransformPoint(world);
            if (hitboxEdge == 0 || hitboxEdge == 1)
            {
                float half = Mathf.Abs(localPoint.x - baseCenter.x);
                // Example: a base width of 2 with its center at x 0 and the mouse at local x 1.5
                // gives half 1.5 and a multiplier of 1.5. A base width of almost zero falls back
                // to 1.
                float mult = baseWH.x > 0.0001f ? (half * 2f / baseWH.x) : 1f;
                state.hw = Mathf.Clamp(mult, 0.01f, 10f);
                state.hasFixedHitboxWidth = false;
            }
            else
            {
                float half = Mathf.Abs(localPoint.y - baseCenter.y);
                float mult = baseWH.y > 0.0001f ? (half * 2f / baseWH.y) : 1f;
                state.hh = Mathf.Clamp(mult, 0.05f, 3f);
                state.hasFixedHitboxHeight = false;
            }
            state.hasHitbox = true;
            o.ApplyHitbox();
            RefreshPanel();
            MarkDirty();
        }

        /// <summary>
        /// Projects only two opposite corners of the bounds at their center depth. Returns false if
        /// either corner is behind the camera. With guiSpace, Y is flipped into IMGUI's top-left
        /// origin.
        /// </summary>
        private bool GetScreenRect(Bounds b, Camera cam, bool guiSpace, out Rect rect)
        {
            rect = new Rect();
            float z = b.center.z;
            Vector3 p1 = cam.WorldToScreenPoint(new Vector3(b.min.x, b.min.y, z));
            Vector3 p2 = cam.WorldToScreenPoint(new Vector3(b.max.x, b.max.y, z));
            if (p1.z < 0f || p2.z < 0f) return false;
            float xMin = Mathf.Min(p1.x, p2.x);
            float xMax = Mathf.Max(p1.x, p2.x);
            float yMin = Mathf.Min(p1.y, p2.y);
            float yMax = Mathf.Max(p1.y, p2.y);
            if (guiSpace)
            {
                float h = Screen.height;
                float gy1 = h - yMax;
                float gy2 = h - yMin;
                yMin = gy1;
                yMax = gy2;
            }
            rect = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
            return true;
        }

        /// <summary>
        /// Only a uGUI InputField counts, so arrow keys and the wheel edit the button unless such a
        /// field has focus.
        /// </summary>
        private bool IsTypingInInputField()
        {
            if (EventSystem.current == null) return false;
            GameObject selectedObj = EventSystem.current.currentSelectedGameObject;
            if (selectedObj == null) return false;
            Selectable selectable = selectedObj.GetComponent<Selectable>();
            return selectable is InputField;
        }

        /// <summary>
        /// Arrows move by 0.01, or 0.1 with Shift, and several arrows in one frame add up. PageUp
        /// scales by 1.05 and PageDown by 0.95, clamped to 0.1–5. If both keys are pressed in the
        /// same frame, PageUp wins.
        /// </summary>
        private void HandleKeyboardAdjust()
        {
            if (selected == null) return;
            ElementState state = SelectedState;
            if (state == null) return;
            float step = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 0.1f : 0.01f;
            bool changed = false;
            if (Input.GetKeyDown(KeyCode.LeftArrow)) { EnsurePos(state); state.px -= step; changed = true; }
            if (Input.GetKeyDown(KeyCode.RightArrow)) { EnsurePos(state); state.px += step; changed = true; }
            if (Input.GetKeyDown(KeyCode.UpArrow)) { EnsurePos(state); state.py += step; changed = true; }
            if (Input.GetKeyDown(KeyCode.DownArrow)) { EnsurePos(state); state.py -= step; changed = true; }
            if (changed)
            {
                selected.SetPosition(state.px, state.py);
                UIOverride o = SelectedOverride;
                if (o != null) o.ApplyPosition(true);
                RefreshPanel(); MarkDirty();
            }
            if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.PageDown))
            {
                if (!state.hasScale)
                {
                    float cur = selected.GetScale();
                    state.sx = cur; state.sy = cur; state.sz = cur; state.hasScale = true;
                }
                float factor = Input.GetKeyDown(KeyCode.PageUp) ? 1.05f : 0.95f;
                float v = Mathf.Clamp(state.sx * factor, 0.1f, 5f);
                state.sx = v; state.sy = v; state.sz = v;
                selected.SetScale(v);
                UIOverride o = SelectedOverride;
                if (o != null) o.ApplyScale();
                RefreshPanel(); MarkDirty();
            }
        }

        /// <summary>
        /// Seeds both coordinates from the live position the first time, so a single arrow press
        /// does not jump the other axis to zero.
        /// </summary>
        private void EnsurePos(ElementState state)
        {
            if (state.hasPos) return;
            Vector2 cur = selected.GetPosition();
            state.px = cur.x; state.py = cur.y; state.hasPos = true;
        }

        /// <summary>
        /// Hit-tests only x and y against each active target's visual bounds. A higher sorting
        /// layer wins, then a higher sorting order, then the smaller area. For example, with
        /// equal layers, orders and areas 4 and 1, the area-1 target is picked.
        /// </summary>
        private MenuTarget FindTargetUnderPointer(Vector3 world)
        {
            MenuTarget best = null;
            float bestArea = float.MaxValue;
            int bestLayerIndex = int.MinValue;
            int bestOrder = int.MinValue;
            for (int i = 0; i < targets.Count; i++)
            {
                MenuTarget t = targets[i];
                if (t == null || !t.Active) continue;
                Bounds b = t.GetVisualBounds();
                if (world.x < b.min.x || world.x > b.max.x || world.y < b.min.y || world.y > b.max.y) continue;
                int layerIndex;
                int order;
                t.GetTopSorting(out layerIndex, out order);
                float area = b.size.x * b.size.y;
                bool better;
                if (best == null) better = true;
                else if (layerIndex > bestLayerIndex) better = true;
                else if (layerIndex == bestLayerIndex && order > bestOrder) better = true;
                else if (layerIndex == bestLayerIndex && order == bestOrder) better = area < bestArea;
                else better = false;
                if (better)
                {
                    best = t;
                    bestArea = area;
                    bestLayerIndex = layerIndex;
                    bestOrder = order;
                }
            }
            return best;
        }

        /// <summary>
        /// Intersects the mouse ray with a camera-facing plane through the reference point. If the
        /// ray misses the plane, it falls back to a point 10 units in front of the camera. With no
        /// camera it returns the origin.
        /// </summary>
        private Vector3 MouseWorld(Vector3 reference)
        {
            Camera cam = GetCamera();
            if (cam == null) return Vector3.zero;
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            Plane plane = new Plane(-cam.transform.forward, reference);
            float enter;
            if (plane.Raycast(ray, out enter)) return ray.GetPoint(enter);
            return cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 10f));
        }

        /// <summary>
        /// Prefers an active main camera. Otherwise it takes the first active orthographic camera
        /// with depth near 0, then any camera at all, and finally null.
        /// </summary>
        private Camera GetCamera()
        {
            Camera main = Camera.main;
            if (main != null && main.isActiveAndEnabled) return main;
            Camera[] all = Camera.allCameras;
            for (int i = 0; i < all.Length; i++)
            {
                Camera c = all[i];
                if (c != null && c.isActiveAndEnabled && c.orthographic && Mathf.Abs(c.depth) < 0.01f) return c;
            }
            if (all.Length > 0) return all[0];
            return null;
        }

        /// <summary>
        /// Draws only during Repaint so the projection and drawing are not repeated for layout and
        /// input events. The yellow box shows the visual bounds with the button name, and the cyan
        /// box with handles shows the hitbox.
        /// </summary>
        private void OnGUI()
        {
            if (!editing || selected == null || selected.transform == null || whiteTexture == null) return;
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            Camera cam = GetCamera();
            if (cam == null) return;
            DrawWorldBounds(selected.GetVisualBounds(), cam, new Color(1f, 0.86f, 0.25f, 0.95f), selected.display);
            Bounds hb;
            if (selected.TryGetHitboxBounds(out hb))
            {
                Color hbColor = new Color(0.2f, 0.95f, 1f, 0.95f);
                DrawWorldBounds(hb, cam, hbColor, "点击范围（拖青色边可改）");
                Rect r;
                if (GetScreenRect(hb, cam, true, out r)) DrawHitboxHandles(r, hbColor);
            }
        }

        /// <summary>
        /// Draws 9-pixel squares centered on the midpoint of each edge of a GUI-space rect,
        /// matching the edges TryBeginHitboxResize can grab. GUI.color is restored afterwards.
        /// </summary>
        private void DrawHitboxHandles(Rect r, Color color)
        {
            float size = 9f;
            Color old = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(new Rect(r.center.x - size * 0.5f, r.yMin - size * 0.5f, size, size), whiteTexture);
            GUI.DrawTexture(new Rect(r.center.x - size * 0.5f, r.yMax - size * 0.5f, size, size), whiteTexture);
            GUI.DrawTexture(new Rect(r.xMin - size * 0.5f, r.center.y - size * 0.5f, size, size), whiteTexture);
            GUI.DrawTexture(new Rect(r.xMax - size * 0.5f, r.center.y - size * 0.5f, size, size), whiteTexture);
            GUI.color = old;
        }

        /// <summary>
        /// Projects all four corners to the screen and skips drawing if any is behind the camera. Y
        /// is flipped to GUI space. Each side is at least 2 pixels so a tiny box stays visible. The
        /// label sits 22 pixels above the top edge.
        /// </summary>
        private void DrawWorldBounds(Bounds b, Camera cam, Color color, string label)
        {
            float z = b.center.z;
            Vector3[] corners = new Vector3[4];
            corners[0] = cam.WorldToScreenPoint(new Vector3(b.min.x, b.min.y, z));
            corners[1] = cam.WorldToScreenPoint(new Vector3(b.max.x, b.min.y, z));
            corners[2] = cam.WorldToScreenPoint(new Vector3(b.max.x, b.max.y, z));
            corners[3] = cam.WorldToScreenPoint(new Vector3(b.min.x, b.max.y, z));
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                if (corners[i].z < 0f) return;
                float guiY = Screen.height - corners[i].y;
                if (corners[i].x < minX) minX = corners[i].x;
                if (corners[i].x > maxX) maxX = corners[i].x;
                if (guiY < minY) minY = guiY;
                if (guiY > maxY) maxY = guiY;
            }
            float width = maxX - minX;
            float height = maxY - minY;
            if (width < 2f) width = 2f;
            if (height < 2f) height = 2f;
            Color old = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(new Rect(minX, minY, width, 2f), whiteTexture);
            GUI.DrawTexture(new Rect(minX, maxY - 2f, width, 2f), whiteTexture);
            GUI.DrawTexture(new Rect(minX, minY, 2f, height), whiteTexture);
            GUI.DrawTexture(new Rect(maxX - 2f, minY, 2f, height), whiteTexture);
            GUI.color = old;
            GUI.Label(new Rect(minX, minY - 22f, 700f, 22f), label, outlineStyle);
        }
    }
}
