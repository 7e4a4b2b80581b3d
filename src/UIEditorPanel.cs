/*
 * Builds a right-docked, scrollable editing panel entirely in code and forwards every control
 * action to a UICustomizerManager. The manager reports back through ShowTarget, ShowBackground and
 * SetHint. Build must run first: it stores the manager and font and creates every widget, and the
 * Show methods return early while their text fields are still null. Programmatic refreshes use
 * SetValueWithoutNotify for sliders. They also raise the suppress flag, so slider callbacks and
 * live input handlers don't echo displayed values back to the manager. The private helpers share
 * one pattern: a RectTransform child, then layout-group or LayoutElement sizing.
 */
using System;
using System.Globalization;
using BepInEx;
using DiskCardGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace InscryptionUICustomizer
{
    /// <summary>
    /// Panel component whose widget references are filled by Build; until then every widget field
    /// is null.
    /// </summary>
    public class UIEditorPanel : MonoBehaviour
    {
        /// <summary>
        /// Receives every edit; it is only assigned in Build, so button, slider and input callbacks
        /// and the hitbox size query in ShowTarget need Build to have run.
        /// </summary>
        private UICustomizerManager manager;
        /// <summary>
        /// Shared by every Text this panel creates; it may stay null when both lookups in LoadFont
        /// fail.
        /// </summary>
        private Font font;

        /// <summary>
        /// Two-line label holding the selected target's display name and path.
        /// </summary>
        private Text selectedText;
        /// <summary>
        /// Shows the one-based position of the selection, e.g. "3 / 12".
        /// </summary>
        private Text indexText;
        /// <summary>
        /// Describes the current scene background and the image count; written only by
        /// ShowBackground.
        /// </summary>
        private Text backgroundText;

        // 背景透明度
        private Slider bgAlphaSlider;
        /// <summary>
        /// Label beside bgAlphaSlider; only SetSlider rewrites it.
        /// </summary>
        private Text bgAlphaValue;

        /// <summary>
        /// Usage text at the bottom of the panel; SetHint replaces it wholesale.
        /// </summary>
        private Text hintText;

        /// <summary>
        /// Target sliders. SetControlsEnabled greys them out together when nothing is selected.
        /// </summary>
        private Slider posXSlider;
        private Slider posYSlider;
        private Slider scaleSlider;
        private Slider scaleXSlider;
        private Slider scaleYSlider;
        private Slider hitWSlider;
        private Slider hitHSlider;
        private Slider tintRSlider;
        private Slider tintGSlider;
        private Slider tintBSlider;
        private Slider tintASlider;

        /// <summary>
        /// Numeric labels paired with the sliders above. The slider callbacks never update them;
        /// only SetSlider does.
        /// </summary>
        private Text posXValue;
        private Text posYValue;
        private Text scaleValue;
        private Text scaleXValue;
        private Text scaleYValue;
        private Text hitWValue;
        private Text hitHValue;
        private Text tintRValue;
        private Text tintGValue;
        private Text tintBValue;
        private Text tintAValue;
        /// <summary>
        /// Toggle buttons whose label and colour SetToggle rewrites to show on or off.
        /// </summary>
        private Button particlesButton;
        private Button bgParticlesButton;
        private Button coverButton;
        private Button backgroundVisibleButton;
        /// <summary>
        /// Takes at most two characters, because MakeInputField gives non-decimal fields a limit of
        /// 2.
        /// </summary>
        private InputField backgroundNumberInput;
        /// <summary>
        /// Decimal fields for a fixed hitbox size, limited to six characters each.
        /// </summary>
        private InputField hitWidthInput;
        private InputField hitHeightInput;
        /// <summary>
        /// Shows the hitbox world size the manager reports for the selection.
        /// </summary>
        private Text hitboxWidthText;

        // 设置滑块/开关本身时不要再回写
        private bool suppress = false;

        /// <summary>
        /// Creates the whole widget tree under this transform. Each call adds another Panel and
        /// repoints every field at the newest widgets.
        /// </summary>
        public void Build(UICustomizerManager mgr)
        {
            this.manager = mgr;
            this.font = LoadFont();

            // Anchored to the right edge at full height. With offsets of -474 and -10, the panel
            // is 464 units wide, 10 in from the right, and 10 in from top and bottom.
            RectTransform panel = MakeRect("Panel", transform);
            panel.anchorMin = new Vector2(1f, 0f);
            panel.anchorMax = new Vector2(1f, 1f);
            panel.pivot = new Vector2(1f, 0.5f);
            panel.offsetMin = new Vector2(-474f, 10f);
            panel.offsetMax = new Vector2(-10f, -10f);

            // Raycast target, so pointer events over the panel land on its background rather than
            // passing through to what is behind it.
            Image image = panel.gameObject.AddComponent<Image>();
            image.color = new Color(0.045f, 0.05f, 0.07f, 0.96f);
            image.raycastTarget = true;

            // Title strip spans from 8 to 42 units below the panel top; the scroll area starts
            // below it.
            Text title = MakeText("Title", panel, "界面自定义 " + UICustomizerPlugin.BuildStamp + "    F8 关闭", 20, TextAnchor.MiddleLeft);
            RectTransform titleRect = title.rectTransform;
            titleRect.anchorMin = new Vector2(0f, 1f);
            titleRect.anchorMax = new Vector2(1f, 1f);
            titleRect.pivot = new Vector2(0.5f, 1f);
            titleRect.offsetMin = new Vector2(14f, -42f);
            titleRect.offsetMax = new Vector2(-14f, -8f);
            title.color = new Color(1f, 0.88f, 0.55f);

            // Fills the panel except the 46-unit title band at the top and an 8-unit margin
            // elsewhere.
            RectTransform scrollArea = MakeRect("ScrollView", panel);
            scrollArea.anchorMin = new Vector2(0f, 0f);
            scrollArea.anchorMax = new Vector2(1f, 1f);
            scrollArea.offsetMin = new Vector2(8f, 8f);
            scrollArea.offsetMax = new Vector2(-8f, -46f);

            // Vertical-only scrolling. Clamped stops the content from being dragged past either
            // end.
            ScrollRect scrollRect = scrollArea.gameObject.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = 32f;

            // Viewport clips the content. Its almost invisible image gives the Mask a graphic and
            // catches pointer events over empty space, so wheel and drag still reach the
            // ScrollRect; showMaskGraphic hides the image itself.
            RectTransform viewport = MakeRect("Viewport", scrollArea);
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            viewport.offsetMin = Vector2.zero;
            viewport.offsetMax = Vector2.zero;
            Image viewportImage = viewport.gameObject.AddComponent<Image>();
            viewportImage.color = new Color(1f, 1f, 1f, 0.003f);
            viewportImage.raycastTarget = true;
            viewport.gameObject.AddComponent<Mask>().showMaskGraphic = false;

            // Content is pinned to the top edge with its pivot at the top, so it grows downward as
            // rows are added.
            RectTransform content = MakeRect("Content", viewport);
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.offsetMin = new Vector2(0f, 0f);
            content.offsetMax = new Vector2(0f, 0f);

            // Stacks every row top to bottom at full width. Heights come from each child's
            // LayoutElement because childForceExpandHeight is off.
            VerticalLayoutGroup group = content.gameObject.AddComponent<VerticalLayoutGroup>();
            group.padding = new RectOffset(8, 8, 6, 8);
            group.spacing = 5f;
            group.childAlignment = TextAnchor.UpperLeft;
            group.childControlWidth = true;
            group.childControlHeight = true;
            group.childForceExpandWidth = true;
            group.childForceExpandHeight = false;

            // Resizes the content to the summed preferred heights, which gives the ScrollRect its
            // scroll range.
            ContentSizeFitter fitter = content.gameObject.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            scrollRect.viewport = viewport;
            scrollRect.content = content;

            selectedText = AddWrappedText(content, "未选中按钮", 44f);
            selectedText.color = new Color(0.85f, 0.95f, 1f);

            // Index row: a fixed 82-unit label followed by two buttons that share the remaining
            // width.
            RectTransform indexRow = AddRow(content, 30f);
            indexText = AddRowText(indexRow, "0 / 0", 82f, TextAnchor.MiddleLeft);
            AddRowButton(indexRow, "◀ 上一个", () => manager.SelectPrev());
            AddRowButton(indexRow, "下一个 ▶", () => manager.SelectNext());

            // Each slider callback forwards only while suppress is false. The initial value passed
            // here is set without notification, so building the panel sends nothing to the
            // manager.
            posXSlider = AddSlider(content, "位置 X", -20f, 20f, 0f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedPosX(v);
            }, out posXValue);
            posYSlider = AddSlider(content, "位置 Y", -20f, 20f, 0f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedPosY(v);
            }, out posYValue);
            // Uniform scale slider; ShowTarget fills it from state.sx when a stored scale exists.
            scaleSlider = AddSlider(content, "整体缩放", 0.1f, 5f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedScale(v);
            }, out scaleValue);

            AddSection(content, "单向缩放（保持像素大小）");
            scaleXSlider = AddSlider(content, "左右 X", 0.05f, 5f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedScaleX(v);
            }, out scaleXValue);
            scaleYSlider = AddSlider(content, "上下 Y", 0.05f, 5f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedScaleY(v);
            }, out scaleYValue);

            // Hitbox multipliers range from 0.05 to 2. Example: a displayed 0.5 is sent to
            // SetSelectedHitboxW as 0.5.
            AddSection(content, "点击范围（缩短长条）");
            hitWSlider = AddSlider(content, "宽度 ×", 0.05f, 2f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedHitboxW(v);
            }, out hitWValue);
            hitHSlider = AddSlider(content, "高度 ×", 0.05f, 2f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedHitboxH(v);
            }, out hitHValue);

            // Fixed width reaches the manager three ways: the Apply button and end-edit forward
            // the raw text, including empty or zero, while live typing goes through
            // ApplyFixedWidthLive, which forwards only a positive parse.
            RectTransform widthRow = AddRow(content, 30f);
            AddRowText(widthRow, "固定宽度", 62f, TextAnchor.MiddleLeft);
            hitWidthInput = MakeInputField(widthRow, InputField.ContentType.DecimalNumber);
            AddRowButton(widthRow, "应用", () => manager.SetSelectedHitboxFixedWidthText(hitWidthInput.text));
            hitWidthInput.onEndEdit.AddListener(delegate(string v)
            {
                manager.SetSelectedHitboxFixedWidthText(v);
            });
            hitWidthInput.onValueChanged.AddListener(delegate(string v)
            {
                ApplyFixedWidthLive(v);
            });

            // Same three paths as the width row, for the height field.
            RectTransform heightRow = AddRow(content, 30f);
            AddRowText(heightRow, "固定高度", 62f, TextAnchor.MiddleLeft);
            hitHeightInput = MakeInputField(heightRow, InputField.ContentType.DecimalNumber);
            AddRowButton(heightRow, "应用", () => manager.SetSelectedHitboxFixedHeightText(hitHeightInput.text));
            hitHeightInput.onEndEdit.AddListener(delegate(string v)
            {
                manager.SetSelectedHitboxFixedHeightText(v);
            });
            hitHeightInput.onValueChanged.AddListener(delegate(string v)
            {
                ApplyFixedHeightLive(v);
            });

            // Placeholder text until ShowTarget writes the measured size.
            hitboxWidthText = AddWrappedText(content, "当前点击范围：-", 20f);
            hitboxWidthText.color = new Color(0.7f, 0.95f, 1f);

            AddSection(content, "按钮/标题颜色");
            // Each tint slider sends its own channel and -1 for the other three. -1 lies outside
            // the 0 to 1 slider range, so it never matches a real slider value.
            tintRSlider = AddSlider(content, "红 R", 0f, 1f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedTint(v, -1f, -1f, -1f);
            }, out tintRValue);
            tintGSlider = AddSlider(content, "绿 G", 0f, 1f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedTint(-1f, v, -1f, -1f);
            }, out tintGValue);
            tintBSlider = AddSlider(content, "蓝 B", 0f, 1f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedTint(-1f, -1f, v, -1f);
            }, out tintBValue);
            tintASlider = AddSlider(content, "透明 A", 0f, 1f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetSelectedTint(-1f, -1f, -1f, v);
            }, out tintAValue);

            // Six buttons share one 28-unit row. Each preset passes RGB only, with no alpha.
            RectTransform presetRow = AddRow(content, 28f);
            AddRowButton(presetRow, "原色", () => manager.ResetSelectedTint());
            AddRowButton(presetRow, "红", () => manager.SetSelectedTintPreset(1f, 0.2f, 0.2f));
            AddRowButton(presetRow, "绿", () => manager.SetSelectedTintPreset(0.2f, 1f, 0.2f));
            AddRowButton(presetRow, "蓝", () => manager.SetSelectedTintPreset(0.25f, 0.5f, 1f));
            AddRowButton(presetRow, "黄", () => manager.SetSelectedTintPreset(1f, 0.85f, 0.2f));
            AddRowButton(presetRow, "紫", () => manager.SetSelectedTintPreset(0.8f, 0.35f, 1f));

            // The label starts as off, and ShowTarget rewrites it for each selection.
            particlesButton = AddButton(content, "粒子效果：关", 32f, delegate()
            {
                manager.ToggleSelectedParticles();
            });

            AddSection(content, "场景背景");
            backgroundText = AddWrappedText(content, "（未选择）", 40f);
            backgroundText.color = new Color(0.8f, 0.9f, 1f);

            RectTransform numberRow = AddRow(content, 30f);
            AddRowText(numberRow, "编号", 40f, TextAnchor.MiddleLeft);
            // The raw text is passed to SelectBackgroundByNumber without parsing here; empty text
            // is passed too.
            backgroundNumberInput = MakeInputField(numberRow, InputField.ContentType.IntegerNumber);
            AddRowButton(numberRow, "选择", () => manager.SelectBackgroundByNumber(backgroundNumberInput.text));

            backgroundVisibleButton = AddButton(content, "背景图：开", 30f, delegate()
            {
                manager.ToggleBackgroundVisible();
            });

            RectTransform cycleRow = AddRow(content, 30f);
            // Steps one image back or forward through the background list.
            AddRowButton(cycleRow, "上一张", () => manager.CycleBackground(-1));
            AddRowButton(cycleRow, "下一张", () => manager.CycleBackground(1));
            AddRowButton(cycleRow, "清除", () => manager.ClearBackground());

            // The label starts as the cover mode, and ShowBackground relabels it from
            // cfg.backgroundCover.
            coverButton = AddButton(content, "显示方式：铺满", 30f, delegate()
            {
                manager.ToggleBackgroundCover();
            });

            // Background alpha from 0 to 1. ShowBackground writes it back under suppress.
            bgAlphaSlider = AddSlider(content, "背景透明", 0f, 1f, 1f, delegate(float v)
            {
                if (!suppress) manager.SetBackgroundAlpha(v);
            }, out bgAlphaValue);

            bgParticlesButton = AddButton(content, "背景粒子：关", 30f, delegate()
            {
                manager.ToggleBackgroundParticles();
            });

            AddButton(content, "打开背景文件夹", 30f, delegate()
            {
                manager.OpenBackgroundFolder();
            });

            AddSection(content, "保存与重置");
            RectTransform mainRow = AddRow(content, 30f);
            AddRowButton(mainRow, "保存", () => manager.SaveNow());
            AddRowButton(mainRow, "放弃重载", () => manager.ReloadFromDisk());

            RectTransform ctrl = AddRow(content, 30f);
            AddRowButton(ctrl, "刷新列表", () => manager.RefreshTargetsNow());
            AddRowButton(ctrl, "重置选中", () => manager.ResetSelected());
            AddRowButton(ctrl, "重置全部按钮", () => manager.ResetAll());

            // 96-unit tall block at 13 pt for the usage text below.
            hintText = AddWrappedText(content, "", 96f);
            hintText.color = new Color(0.68f, 0.72f, 0.78f);
            hintText.fontSize = 13;
            hintText.text =
                "用法：进入主菜单后按 F8。\n" +
                "点击按钮或标题选中；拖动可移动。\n" +
                "Ctrl+滚轮 缩放；Ctrl+Shift 只缩左右；Ctrl+Alt 只缩上下。\n" +
                "“左右 X / 上下 Y”可只缩一个方向，避免文字变得太小。\n" +
                "“点击范围 宽度/高度 ×”只改点击长条，不改外观。\n" +
                "也可以直接拖动青色框的四条边，改这个按钮的点击范围。\n" +
                "“固定宽度/固定高度”直接输入世界单位，参考“当前点击范围”。\n" +
                "“上一个/下一个”可切换未激活的按钮。\n" +
                "背景图放到 backgrounds 文件夹，输入“编号”后点选择。\n" +
                "“背景图：开/关”可以临时隐藏/显示背景。\n" +
                "元素没出现时点“刷新列表”。\n" +
                "F8 退出并自动保存。";
        }

        /// <summary>
        /// Refreshes every target control from the live transform, overridden by any stored state.
        /// It returns immediately when Build has not run, because selectedText is then null.
        /// </summary>
        public void ShowTarget(MenuTarget target, int index, int count, ElementState state)
        {
            if (selectedText == null) return;

            // With no target, only the labels are reset and the controls disabled; slider values
            // keep whatever they last showed.
            if (target == null)
            {
                selectedText.text = "未选中按钮";
                indexText.text = "0 / 0";
                SetControlsEnabled(false);
                return;
            }

            SetControlsEnabled(true);
            selectedText.text = target.display + "\n" + target.path;
            // index is zero-based and shown one-based. Example: index 2, count 7 gives "3 / 7".
            indexText.text = (index + 1).ToString() + " / " + count.ToString();

            // Baseline from the live object; per-axis scale comes straight from localScale.
            Vector2 pos = target.GetPosition();
            float scale = target.GetScale();
            float sx = target.transform.localScale.x;
            float sy = target.transform.localScale.y;

            if (state != null)
            {
                if (state.hasPos) pos = new Vector2(state.px, state.py);
                // A stored scale replaces all three values. Example: sx 2 and sy 0.5 show uniform
                // 2, X 2 and Y 0.5, since the uniform slider takes state.sx.
                if (state.hasScale)
                {
                    scale = state.sx;
                    sx = state.sx;
                    sy = state.sy;
                }
            }

            // Without a stored tint, every channel shows 1.
            float cr = 1f, cg = 1f, cb = 1f, ca = 1f;
            if (state != null && state.hasTint)
            {
                cr = state.cr; cg = state.cg; cb = state.cb; ca = state.ca;
            }

            // Without a stored hitbox, both multipliers show 1.
            float hw = 1f, hh = 1f;
            if (state != null && state.hasHitbox)
            {
                hw = state.hw;
                hh = state.hh;
            }

            // suppress is raised before the updates below. Assigning InputField.text raises
            // onValueChanged, and the live handlers ignore it while suppress is true.
            suppress = true;
            SetSlider(posXSlider, pos.x, posXValue);
            SetSlider(posYSlider, pos.y, posYValue);
            SetSlider(scaleSlider, scale, scaleValue);
            SetSlider(scaleXSlider, sx, scaleXValue);
            SetSlider(scaleYSlider, sy, scaleYValue);
            SetSlider(hitWSlider, hw, hitWValue);
            SetSlider(hitHSlider, hh, hitHValue);
            // A focused field is skipped so a refresh doesn't overwrite what the user is typing.
            // With no fixed width stored, the field is emptied.
            if (hitWidthInput != null && !hitWidthInput.isFocused)
            {
                hitWidthInput.text = state != null && state.hasFixedHitboxWidth ? state.fixedHitboxWidth.ToString("0.00") : "";
            }
            if (hitHeightInput != null && !hitHeightInput.isFocused)
            {
                hitHeightInput.text = state != null && state.hasFixedHitboxHeight ? state.fixedHitboxHeight.ToString("0.00") : "";
            }
            if (hitboxWidthText != null)
            {
                // A width of zero or less shows a dash instead of numbers.
                Vector2 size = manager.GetSelectedHitboxWorldSize();
                hitboxWidthText.text = size.x > 0f
                    ? "当前点击范围：宽 " + size.x.ToString("0.00") + " × 高 " + size.y.ToString("0.00") + "（界面宽约 4.8）"
                    : "当前点击范围：-";
            }
            SetSlider(tintRSlider, cr, tintRValue);
            SetSlider(tintGSlider, cg, tintGValue);
            SetSlider(tintBSlider, cb, tintBValue);
            SetSlider(tintASlider, ca, tintAValue);
            suppress = false;

            // Particles show as off when there is no state.
            bool particles = state != null && state.particles;
            SetToggle(particlesButton, "粒子效果", particles);
        }

        /// <summary>
        /// Writes the background description, alpha slider and the three background toggles. It
        /// returns early without Build or without a config.
        /// </summary>
        public void ShowBackground(SceneConfig cfg, int fileCount, int currentIndex)
        {
            if (backgroundText == null || cfg == null) return;

            if (string.IsNullOrEmpty(cfg.background))
            {
                backgroundText.text = "未选择（输入编号后点“选择”）\n共 " + fileCount.ToString() + " 张图片";
            }
            else
            {
                // A negative currentIndex shows "?". Example: currentIndex 2 with 7 files gives
                // "3/7", and -1 gives "?/7".
                string pos = currentIndex >= 0 ? ((currentIndex + 1).ToString() + "/" + fileCount.ToString()) : ("?/" + fileCount.ToString());
                backgroundText.text = "第 " + pos + " 张：" + cfg.background + "\n输入编号可切换背景";
            }

            // The slider update itself sends no notification; suppress matches the pattern used in
            // ShowTarget.
            suppress = true;
            SetSlider(bgAlphaSlider, cfg.backgroundAlpha, bgAlphaValue);
            suppress = false;

            // The visibility toggle shows on when the background is not hidden.
            SetToggle(backgroundVisibleButton, "背景图", !cfg.backgroundHidden);
            SetToggle(bgParticlesButton, "背景粒子", cfg.backgroundParticles);
            SetToggle(coverButton, "显示方式", cfg.backgroundCover);
            // SetToggle first writes an on/off label and colour. This then replaces the text with
            // the mode name while the colour stays.
            if (coverButton != null)
            {
                Text coverText = coverButton.GetComponentInChildren<Text>();
                if (coverText != null) coverText.text = cfg.backgroundCover ? "显示方式：铺满" : "显示方式：拉伸";
            }
        }

        public void SetHint(string text)
        {
            if (hintText != null) hintText.text = text;
        }

        /// <summary>
        /// Only target-dependent controls are switched; the index, background, save and reset
        /// controls stay usable with no selection.
        /// </summary>
        private void SetControlsEnabled(bool enabled)
        {
            Slider[] sliders = new Slider[] { posXSlider, posYSlider, scaleSlider, scaleXSlider, scaleYSlider, hitWSlider, hitHSlider, tintRSlider, tintGSlider, tintBSlider, tintASlider };
            for (int i = 0; i < sliders.Length; i++)
            {
                if (sliders[i] != null) sliders[i].interactable = enabled;
            }
            if (particlesButton != null) particlesButton.interactable = enabled;
            if (hitWidthInput != null) hitWidthInput.interactable = enabled;
            if (hitHeightInput != null) hitHeightInput.interactable = enabled;
        }

        /// <summary>
        /// Clamps to the slider range before setting without notification, so the label shows the
        /// clamped value. Example: 35 on the ±20 position slider shows 20 and "20.00".
        /// </summary>
        private static void SetSlider(Slider slider, float value, Text valueText)
        {
            if (slider == null) return;
            if (value < slider.minValue) value = slider.minValue;
            if (value > slider.maxValue) value = slider.maxValue;
            slider.SetValueWithoutNotify(value);
            if (valueText != null) valueText.text = value.ToString("0.00");
        }

        /// <summary>
        /// Rewrites the child label as "label：开/关" and recolours the image green for on, or back to
        /// the default button grey for off.
        /// </summary>
        private void SetToggle(Button button, string label, bool on)
        {
            if (button == null) return;
            Text t = button.GetComponentInChildren<Text>();
            if (t != null) t.text = label + (on ? "：开" : "：关");
            Image img = button.GetComponent<Image>();
            if (img != null)
            {
                img.color = on ? new Color(0.22f, 0.55f, 0.42f, 0.95f) : new Color(0.18f, 0.2f, 0.26f, 0.95f);
            }
        }

        /// <summary>
        /// Tries the listed OS font names first, then Unity's built-in Arial. Failures in either
        /// step are swallowed, so the result may be null.
        /// </summary>
        private Font LoadFont()
        {
            Font f = null;
            try
            {
                f = Font.CreateDynamicFontFromOSFont(new string[] { "Microsoft YaHei", "SimHei", "Arial" }, 16);
            }
            catch
            {
                f = null;
            }
            if (f == null)
            {
                try
                {
                    f = Resources.GetBuiltinResource<Font>("Arial.ttf");
                }
                catch
                {
                    f = null;
                }
            }
            return f;
        }

        /// <summary>
        /// Parents with worldPositionStays false, so the anchors and offsets set afterwards are in
        /// the parent's local space.
        /// </summary>
        private RectTransform MakeRect(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Labels are not raycast targets, so they never block clicks on the buttons or sliders
        /// beneath them. Text wraps horizontally and overflows vertically.
        /// </summary>
        private Text MakeText(string name, Transform parent, string text, int size, TextAnchor anchor)
        {
            Text t = MakeRect(name, parent).gameObject.AddComponent<Text>();
            t.font = font;
            t.fontSize = size;
            t.text = text;
            t.alignment = anchor;
            t.color = Color.white;
            t.raycastTarget = false;
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            return t;
        }

        /// <summary>
        /// Horizontal row with a fixed height, set as both preferred and minimum. Children fill the
        /// width unless their LayoutElement fixes it.
        /// </summary>
        private RectTransform AddRow(Transform parent, float height)
        {
            RectTransform row = MakeRect("Row", parent);
            HorizontalLayoutGroup group = row.gameObject.AddComponent<HorizontalLayoutGroup>();
            group.spacing = 6f;
            group.childAlignment = TextAnchor.MiddleLeft;
            group.childControlWidth = true;
            group.childControlHeight = true;
            group.childForceExpandWidth = true;
            group.childForceExpandHeight = false;
            LayoutElement le = row.gameObject.AddComponent<LayoutElement>();
            le.preferredHeight = height;
            le.minHeight = height;
            return row;
        }

        /// <summary>
        /// Fixed-width label; flexibleWidth 0 keeps it from taking spare row width.
        /// </summary>
        private Text AddRowText(RectTransform row, string text, float width, TextAnchor anchor)
        {
            Text t = MakeText("Label", row, text, 15, anchor);
            LayoutElement le = t.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = width;
            le.minWidth = width;
            le.flexibleWidth = 0f;
            return t;
        }

        /// <summary>
        /// Row buttons share the leftover width equally, with at least 60 units each.
        /// </summary>
        private Button AddRowButton(RectTransform row, string label, Action action)
        {
            Button b = MakeButton(row, label, action);
            LayoutElement le = b.gameObject.GetComponent<LayoutElement>();
            if (le == null) le = b.gameObject.AddComponent<LayoutElement>();
            le.flexibleWidth = 1f;
            le.minWidth = 60f;
            return b;
        }

        /// <summary>
        /// Full-width button with a fixed height inside the vertical content group.
        /// </summary>
        private Button AddButton(Transform parent, string label, float height, Action action)
        {
            Button b = MakeButton(parent, label, action);
            LayoutElement le = b.gameObject.GetComponent<LayoutElement>();
            if (le == null) le = b.gameObject.AddComponent<LayoutElement>();
            le.preferredHeight = height;
            le.minHeight = height;
            return b;
        }

        /// <summary>
        /// Dark button with its image as the target graphic. Navigation is None, so the button
        /// takes no part in automatic keyboard or controller navigation.
        /// </summary>
        private Button MakeButton(Transform parent, string label, Action action)
        {
            GameObject go = new GameObject("Button", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            Image image = go.AddComponent<Image>();
            image.color = new Color(0.18f, 0.2f, 0.26f, 0.95f);
            image.raycastTarget = true;
            Button button = go.AddComponent<Button>();
            button.targetGraphic = image;
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            if (action != null) button.onClick.AddListener(delegate { action(); });

            Text text = MakeText("Text", go.transform, label, 14, TextAnchor.MiddleCenter);
            RectTransform textRect = text.rectTransform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = new Vector2(4f, 2f);
            textRect.offsetMax = new Vector2(-4f, -2f);
            text.color = Color.white;
            return button;
        }

        /// <summary>
        /// Ignores changes during suppress. It forwards the original text, untrimmed, only when it
        /// parses with the invariant culture to a value above zero. Example: "1.5" is forwarded,
        /// while "", "0" and "-" are not.
        /// </summary>
        private void ApplyFixedWidthLive(string text)
        {
            if (suppress) return;
            float value;
            if (float.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value > 0f)
            {
                manager.SetSelectedHitboxFixedWidthText(text);
            }
        }

        private void ApplyFixedHeightLive(string text)
        {
            if (suppress) return;
            float value;
            if (float.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value > 0f)
            {
                manager.SetSelectedHitboxFixedHeightText(text);
            }
        }

        /// <summary>
        /// Input field with a background image, a text child and a faint placeholder, inset 6 units
        /// horizontally. The character limit is 6 for decimal fields and 2 for others, so
        /// background numbers top out at two digits.
        /// </summary>
        private InputField MakeInputField(RectTransform row, InputField.ContentType contentType)
        {
            GameObject go = new GameObject("InputField", typeof(RectTransform));
            go.transform.SetParent(row, false);

            Image background = go.AddComponent<Image>();
            background.color = new Color(0.12f, 0.14f, 0.18f, 0.95f);
            background.raycastTarget = true;

            LayoutElement le = go.AddComponent<LayoutElement>();
            le.flexibleWidth = 1f;
            le.minWidth = 50f;

            InputField field = go.AddComponent<InputField>();

            Text text = MakeText("Text", go.transform, "", 14, TextAnchor.MiddleLeft);
            RectTransform textRect = text.rectTransform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = new Vector2(6f, 2f);
            textRect.offsetMax = new Vector2(-6f, -2f);
            text.raycastTarget = false;
            // Overflow keeps a long entry on one line instead of wrapping inside the field.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;

            Text placeholder = MakeText("Placeholder", go.transform, "数字", 13, TextAnchor.MiddleLeft);
            RectTransform placeRect = placeholder.rectTransform;
            placeRect.anchorMin = Vector2.zero;
            placeRect.anchorMax = Vector2.one;
            placeRect.offsetMin = new Vector2(6f, 2f);
            placeRect.offsetMax = new Vector2(-6f, -2f);
            placeholder.color = new Color(1f, 1f, 1f, 0.35f);
            placeholder.raycastTarget = false;

            field.textComponent = text;
            field.placeholder = placeholder;
            field.contentType = contentType;
            field.characterLimit = contentType == InputField.ContentType.DecimalNumber ? 6 : 2;
            return field;
        }

        /// <summary>
        /// Builds the standard Slider child layout (Background, Fill Area/Fill and Handle Slide
        /// Area/Handle) and links the fill and handle. The initial value is set before the listener
        /// is attached, so building triggers no callback.
        /// </summary>
        private Slider AddSlider(Transform parent, string label, float min, float max, float value, Action<float> onChange, out Text valueText)
        {
            RectTransform row = AddRow(parent, 28f);
            AddRowText(row, label, 70f, TextAnchor.MiddleLeft);

            RectTransform sliderRect = MakeRect("Slider", row);
            LayoutElement le = sliderRect.gameObject.AddComponent<LayoutElement>();
            le.flexibleWidth = 1f;
            le.minWidth = 80f;

            Slider slider = sliderRect.gameObject.AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = false;
            slider.direction = Slider.Direction.LeftToRight;
            slider.navigation = new Navigation { mode = Navigation.Mode.None };

            RectTransform background = MakeRect("Background", sliderRect);
            background.anchorMin = new Vector2(0f, 0.3f);
            background.anchorMax = new Vector2(1f, 0.7f);
            background.offsetMin = Vector2.zero;
            background.offsetMax = Vector2.zero;
            Image backgroundImage = background.gameObject.AddComponent<Image>();
            backgroundImage.color = new Color(0.12f, 0.14f, 0.18f, 0.95f);

            RectTransform fillArea = MakeRect("Fill Area", sliderRect);
            fillArea.anchorMin = new Vector2(0f, 0.3f);
            fillArea.anchorMax = new Vector2(1f, 0.7f);
            // Fill and handle areas are inset 4 and 8 units so the fill end lines up under the
            // handle.
            fillArea.offsetMin = new Vector2(4f, 0f);
            fillArea.offsetMax = new Vector2(-4f, 0f);
            RectTransform fill = MakeRect("Fill", fillArea);
            fill.anchorMin = new Vector2(0f, 0f);
            fill.anchorMax = new Vector2(0f, 1f);
            fill.sizeDelta = new Vector2(10f, 0f);
            Image fillImage = fill.gameObject.AddComponent<Image>();
            fillImage.color = new Color(0.35f, 0.72f, 0.82f, 0.95f);

            RectTransform slideArea = MakeRect("Handle Slide Area", sliderRect);
            slideArea.anchorMin = new Vector2(0f, 0f);
            slideArea.anchorMax = new Vector2(1f, 1f);
            slideArea.offsetMin = new Vector2(8f, 0f);
            slideArea.offsetMax = new Vector2(-8f, 0f);
            RectTransform handle = MakeRect("Handle", slideArea);
            handle.sizeDelta = new Vector2(16f, 0f);
            Image handleImage = handle.gameObject.AddComponent<Image>();
            handleImage.color = new Color(0.95f, 0.96f, 0.98f, 1f);

            slider.fillRect = fill;
            slider.handleRect = handle;
            slider.targetGraphic = handleImage;
            slider.SetValueWithoutNotify(value);
            if (onChange != null) slider.onValueChanged.AddListener(delegate(float v) { onChange(v); });

            // Fixed 48-unit value label on the right. It is initialised here and afterwards
            // changed only by SetSlider.
            valueText = MakeText("Value", row, value.ToString("0.00"), 13, TextAnchor.MiddleRight);
            LayoutElement vle = valueText.gameObject.AddComponent<LayoutElement>();
            vle.preferredWidth = 48f;
            vle.minWidth = 48f;

            return slider;
        }

        /// <summary>
        /// Gold 28-unit heading that splits the content into groups.
        /// </summary>
        private void AddSection(Transform parent, string text)
        {
            Text t = MakeText("Section", parent, text, 16, TextAnchor.MiddleLeft);
            t.color = new Color(1f, 0.86f, 0.5f);
            LayoutElement le = t.gameObject.AddComponent<LayoutElement>();
            le.preferredHeight = 28f;
            le.minHeight = 28f;
        }

        /// <summary>
        /// Top-left wrapping text with a fixed height. Text longer than that height spills over
        /// rather than growing the row.
        /// </summary>
        private Text AddWrappedText(Transform parent, string text, float height)
        {
            Text t = MakeText("Wrapped", parent, text, 14, TextAnchor.UpperLeft);
            LayoutElement le = t.gameObject.AddComponent<LayoutElement>();
            le.preferredHeight = height;
            le.minHeight = height;
            return t;
        }
    }
}
