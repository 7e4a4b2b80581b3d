/*
 * Keeps one menu element showing its saved overrides: position, scale, tint, a sparkle effect and
 * click-box size. Init stores the target and its ElementState, records the original position and
 * scale into that state once, snapshots renderer colors and box colliders once, and applies
 * everything. LateUpdate then re-applies position, scale, tint and hitbox every frame. Every
 * override is computed from the captured originals rather than from current values, so repeated
 * passes never compound. ResetToBase clears the state's flags and values and puts every captured
 * original back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DiskCardGame;

namespace InscryptionUICustomizer
{
    /// <summary>
    /// MonoBehaviour attached to a MenuTarget that applies and re-asserts
    /// its persisted overrides (position, scale, tint, particles, hitbox).
    /// </summary>
    public class UIOverride : MonoBehaviour
    {
        private MenuTarget target;
        /// <summary>
        /// Written to as well as read: EnsureBase stores the base fields here and ResetToBase
        /// writes neutral values into it.
        /// </summary>
        private ElementState state;

        // captured once
        private readonly List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();
        /// <summary>
        /// Parallel to spriteRenderers: index i holds the color renderer i had when captured. Nulls
        /// are skipped at capture time, so the two lists stay aligned.
        /// </summary>
        private readonly List<Color> spriteOriginalColors = new List<Color>();
        private readonly List<Graphic> graphics = new List<Graphic>();
        private readonly List<Color> graphicOriginalColors = new List<Color>();
        private readonly List<BoxCollider2D> boxColliders = new List<BoxCollider2D>();
        /// <summary>
        /// Sizes and offsets at capture time, parallel to boxColliders. ApplyHitbox always scales
        /// from these, so multipliers never stack from frame to frame.
        /// </summary>
        private readonly List<Vector2> boxOriginalSizes = new List<Vector2>();
        private readonly List<Vector2> boxOriginalOffsets = new List<Vector2>();
        /// <summary>
        /// Each snapshot happens once, so components added under the target later are not picked
        /// up.
        /// </summary>
        private bool collidersCaptured;
        private bool visualsCaptured;
        /// <summary>
        /// Set once a tint has been written, so turning tint off restores the originals a single
        /// time instead of overwriting colors every frame.
        /// </summary>
        private bool tintApplied;

        private AscensionMenuBlinkEffect[] blinkEffects;
        private WorldParticleEffect particleEffect;

        public ElementState State { get { return state; } }

        /// <summary>
        /// When s is null this returns before capturing anything, and every later Apply call stays
        /// a no-op.
        /// </summary>
        public void Init(MenuTarget t, ElementState s)
        {
            target = t;
            state = s;
            if (state == null) return;

            EnsureBase();
            CaptureVisuals();
            ApplyAll();
        }

        /// <summary>
        /// Captures the original position/scale exactly once, so overrides are
        /// always computed from a stable base.
        /// </summary>
        public void EnsureBase()
        {
            // hasBase is stored in the state object, so a state that already has a base keeps it
            // even when a fresh UIOverride is initialized with it.
            if (state == null || state.hasBase || target == null) return;

            var lp = target.transform.localPosition;
            var ls = target.transform.localScale;

            // when the slottable reports a start position, use that as the base
            if (target.slottable != null && target.Active)
            {
                var sp = target.slottable.StartPosition;
                // The start position replaces the transform's x and y when it is non-zero, or when
                // the transform sits at the origin. For example, start (0,0) with transform (1,2)
                // keeps (1,2), while start (3,1) always wins. Only x and y are stored; z is not
                // part of the base.
                if (sp.sqrMagnitude > 0.000001f || lp.sqrMagnitude < 0.000001f)
                {
                    lp.x = sp.x;
                    lp.y = sp.y;
                }
            }

            state.bpx = lp.x; state.bpy = lp.y;
            state.bsx = ls.x; state.bsy = ls.y; state.bsz = ls.z;
            state.hasBase = true;
        }

        public void ApplyAll()
        {
            if (state == null || target == null) return;
            EnsureBase();
            CaptureVisuals();
            // With false, a slotted element keeps its slot position rather than being pulled back
            // to its saved spot.
            ApplyPosition(false);
            ApplyScale();
            ApplyTint();
            ApplyParticles();
            ApplyHitbox();
        }

        // ---------------------------------------------------------------- API

        public bool TryGetPrimaryHitboxBase(out Vector2 size, out Vector2 center)
        {
            // These defaults are what callers get when there are no colliders: a unit size at the
            // origin.
            size = new Vector2(1f, 1f);
            center = Vector2.zero;

            CaptureColliders();
            if (boxColliders.Count == 0) return false;

            // Falls back to the first captured collider when none sits on the target's own
            // transform.
            int index = 0;
            for (int i = 0; i < boxColliders.Count; i++)
            {
                if (boxColliders[i] != null && boxColliders[i].transform == target.transform)
                {
                    index = i;
                    break;
                }
            }

            // Returns the captured originals, not the collider's current, possibly overridden,
            // size.
            size = boxOriginalSizes[index];
            center = boxOriginalOffsets[index];
            return true;
        }

        /// <summary>Re-applies every persisted override. Cheap enough for Update().</summary>
        public void Enforce()
        {
            if (target == null || state == null) return;
            ApplyPosition(false);
            ApplyScale();
            ApplyTint();
            ApplyHitbox();
        }

        public void ApplyHitbox()
        {
            if (state == null || target == null) return;

            CaptureColliders();
            if (boxColliders.Count == 0) return;

            // The multipliers are clamped, so a box never collapses to zero. For example, hw 20
            // becomes 10 and hh 0 becomes 0.05.
            float w = Mathf.Clamp(state.hw, 0.01f, 10f);
            float h = Mathf.Clamp(state.hh, 0.05f, 3f);

            for (int i = 0; i < boxColliders.Count; i++)
            {
                BoxCollider2D col = boxColliders[i];
                if (col == null) continue;

                Vector3 lossy = col.transform.lossyScale;
                // A near-zero world scale falls back to 1 so the fixed-size division below cannot
                // divide by zero.
                float sx = Mathf.Abs(lossy.x) > 0.0001f ? Mathf.Abs(lossy.x) : 1f;
                float sy = Mathf.Abs(lossy.y) > 0.0001f ? Mathf.Abs(lossy.y) : 1f;

                // A fixed size is given in world units and divided by the collider's world scale
                // to get a local size. For example, a fixed width of 2 with lossy x of 4 gives a
                // local width of 0.5. Otherwise the original is multiplied, so 1.5 × hw 2 gives 3.
                float targetWidth = state.hasFixedHitboxWidth ? state.fixedHitboxWidth / sx : boxOriginalSizes[i].x * w;
                float targetHeight = state.hasFixedHitboxHeight ? state.fixedHitboxHeight / sy : boxOriginalSizes[i].y * h;
                Vector2 targetSize = new Vector2(targetWidth, targetHeight);
                if ((col.size - targetSize).sqrMagnitude > 0.0000001f)
                {
                    col.size = targetSize;
                }

                // The offset is pinned to its original, so resizing grows or shrinks the box
                // around the original center.
                if ((col.offset - boxOriginalOffsets[i]).sqrMagnitude > 0.0000001f)
                {
                    col.offset = boxOriginalOffsets[i];
                }
            }

            // Pushes this frame's transform changes into the 2D physics scene, so hit tests see
            // them without waiting for the next simulation step.
            Physics2D.SyncTransforms();
        }

        public void ApplyPosition(bool force)
        {
            if (state == null || !state.hasPos || target == null) return;

            Vector3 lp = target.transform.localPosition;

            if (target.slottable != null)
            {
                // A slotted element is left alone unless forced, so the saved spot does not fight
                // the slot.
                if (target.slottable.Slotted && !force) return;

                Vector2 desired = new Vector2(state.px, state.py);
                Vector2 currentStart = target.slottable.StartPosition;
                // Reaching this point means the call was forced or the element is unslotted.
                if (force || !target.slottable.Slotted)
                {
                    // The slottable's start position is reinitialized only when it differs from
                    // the saved one.
                    if ((currentStart - desired).sqrMagnitude > 0.000001f)
                    {
                        target.slottable.ReInitPosition(desired);
                    }

                    // also update the live transform
                    if (!target.slottable.Slotted)
                    {
                        // When forced while slotted, only the start position changes; the element
                        // stays where its slot put it.
                        lp.x = state.px; lp.y = state.py;
                        target.transform.localPosition = lp;
                    }
                }
            }
            else
            {
                // Only x and y are overridden; z keeps its current value.
                lp.x = state.px; lp.y = state.py;
                target.transform.localPosition = lp;
            }
        }

        public void ApplyScale()
        {
            if (state == null || !state.hasScale || target == null) return;
            Vector3 desired = new Vector3(state.sx, state.sy, state.sz);
            if ((target.transform.localScale - desired).sqrMagnitude > 0.0000001f)
            {
                target.transform.localScale = desired;
            }
        }

        public void ApplyTint()
        {
            if (state == null) return;
            CaptureVisuals();

            if (state.hasTint)
            {
                // tinted cards lose their idle blink so the color stays pure
                DisableBlinkEffects();

                Color tint = state.TintColor;

                for (int i = 0; i < spriteRenderers.Count; i++)
                {
                    SpriteRenderer sr = spriteRenderers[i];
                    if (sr == null) continue;
                    Color original = spriteOriginalColors[i];
                    // These are the standard luma weights. A dark original (luma under 0.25, such
                    // as a 0.1 grey) would stay near black if multiplied, so it takes the tint
                    // color outright and keeps its own alpha. Brighter originals are multiplied,
                    // so white × tint gives the tint.
                    float luminance = 0.299f * original.r + 0.587f * original.g + 0.114f * original.b;
                    if (luminance < 0.25f)
                        sr.color = new Color(tint.r, tint.g, tint.b, tint.a * original.a);
                    else
                        sr.color = Multiply(original, tint);
                }

                for (int i = 0; i < graphics.Count; i++)
                {
                    Graphic g = graphics[i];
                    if (g == null) continue;
                    // Text always takes the tint color itself and keeps only its original alpha.
                    // Other graphics are multiplied like bright sprites.
                    if (g is Text)
                    {
                        Color original = graphicOriginalColors[i];
                        g.color = new Color(tint.r, tint.g, tint.b, tint.a * original.a);
                    }
                    else
                    {
                        g.color = Multiply(graphicOriginalColors[i], tint);
                    }
                }

                tintApplied = true;
            }
            else if (tintApplied)
            {
                RestoreOriginalColors();
                tintApplied = false;
            }
        }

        public void ApplyParticles()
        {
            if (state == null || target == null) return;

            if (state.particles)
            {
                if (particleEffect == null)
                {
                    // Created once and kept until particles is turned off. It uses the element's
                    // topmost sorting layer and order as reported by the target.
                    target.GetTopSorting(out int topLayer, out int topOrder);
                    int sortingLayerId = SortingLayerUtil.GetId(topLayer);

                    var go = new GameObject("UICustomizer_ParticleEffect");
                    go.layer = target.transform.gameObject.layer;
                    // Parented without keeping its world position, so it follows the element's
                    // movement and scale.
                    go.transform.SetParent(target.transform, false);
                    particleEffect = go.AddComponent<WorldParticleEffect>();
                    // The order is set 10 above the top order so the dots draw over the element.
                    // The bounds are passed in world space; the effect converts them.
                    particleEffect.Init(
                        target.GetWorldBounds(),
                        sortingLayerId,
                        topOrder + 10,
                        new Color(1f, 0.86f, 0.45f, 1f)
                    );
                }
            }
            else if (particleEffect != null)
            {
                Destroy(particleEffect.gameObject);
                particleEffect = null;
            }
        }

        public void ResetToBase()
        {
            if (state == null || target == null) return;
            EnsureBase();

            // The flags are cleared first, so later LateUpdate passes do nothing for position,
            // scale and tint. Setting hw and hh to 1 with no fixed sizes makes ApplyHitbox
            // reproduce the original box sizes.
            state.hasPos = false;
            state.hasScale = false;
            state.hasTint = false;
            state.particles = false;
            state.hasHitbox = false;
            state.hw = 1f;
            state.hh = 1f;
            state.hasFixedHitboxWidth = false;
            state.fixedHitboxWidth = 1f;
            state.hasFixedHitboxHeight = false;
            state.fixedHitboxHeight = 1f;
            state.cr = 1f; state.cg = 1f; state.cb = 1f; state.ca = 1f;

            CaptureColliders();
            // The capture runs first so the lists are filled before restoring.
            RestoreColliders();

            Vector3 lp = target.transform.localPosition;
            lp.x = state.bpx; lp.y = state.bpy;
            target.transform.localPosition = lp;
            // Both the transform and the slottable's start position are set to the base, so the
            // two agree.
            if (target.slottable != null)
            {
                target.slottable.ReInitPosition(new Vector2(state.bpx, state.bpy));
            }

            target.transform.localScale = new Vector3(state.bsx, state.bsy, state.bsz);

            RestoreOriginalColors();
            tintApplied = false;

            if (particleEffect != null)
            {
                Destroy(particleEffect.gameObject);
                particleEffect = null;
            }
        }

        // ----------------------------------------------------------- capture

        private void CaptureColliders()
        {
            if (collidersCaptured || target == null) return;
            // The flag is set before the scan, so a target with no box colliders is not rescanned
            // every frame.
            collidersCaptured = true;

            // Includes inactive children. Objects whose names start with UICustomizer, as this
            // mod's own particle objects do, are skipped.
            var cols = target.transform.GetComponentsInChildren<BoxCollider2D>(true);
            foreach (var c in cols)
            {
                if (c == null) continue;
                if (c.gameObject.name.StartsWith("UICustomizer")) continue;
                boxColliders.Add(c);
                boxOriginalSizes.Add(c.size);
                boxOriginalOffsets.Add(c.offset);
            }
        }

        private void RestoreColliders()
        {
            for (int i = 0; i < boxColliders.Count; i++)
            {
                BoxCollider2D col = boxColliders[i];
                if (col == null) continue;
                col.size = boxOriginalSizes[i];
                col.offset = boxOriginalOffsets[i];
            }
        }

        private void CaptureVisuals()
        {
            if (visualsCaptured || target == null) return;
            visualsCaptured = true;

            var srs = target.GetSpriteRenderersForTint();
            for (int i = 0; i < srs.Count; i++)
            {
                if (srs[i] == null) continue;
                spriteRenderers.Add(srs[i]);
                spriteOriginalColors.Add(srs[i].color);
            }

            var gs = target.GetGraphicsForTint();
            for (int i = 0; i < gs.Count; i++)
            {
                if (gs[i] == null) continue;
                graphics.Add(gs[i]);
                graphicOriginalColors.Add(gs[i].color);
            }

            // Found once alongside the colors, and this search also includes inactive children.
            blinkEffects = target.transform.GetComponentsInChildren<AscensionMenuBlinkEffect>(true);
        }

        private void DisableBlinkEffects()
        {
            if (blinkEffects == null) return;
            for (int i = 0; i < blinkEffects.Length; i++)
            {
                AscensionMenuBlinkEffect b = blinkEffects[i];
                if (b == null || !b.enabled) continue;
                // Errors from a blink component are swallowed, so one failure does not stop the
                // tint from being applied.
                try { b.SetBlinkingEnabled(false); } catch { }
            }
        }

        private void RestoreOriginalColors()
        {
            for (int i = 0; i < spriteRenderers.Count; i++)
            {
                if (spriteRenderers[i] != null)
                    spriteRenderers[i].color = spriteOriginalColors[i];
            }
            for (int i = 0; i < graphics.Count; i++)
            {
                if (graphics[i] != null)
                    graphics[i].color = graphicOriginalColors[i];
            }
            // The blink that a tint stopped starts again once the tint is gone.
            if (tintApplied && blinkEffects != null)
                foreach (var b in blinkEffects)
                    if (b != null && b.enabled) try { b.SetBlinkingEnabled(true); } catch { }
        }

        private static Color Multiply(Color a, Color b)
        {
            return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        }

        // ---------------------------------------------------------- lifecycle

        private void LateUpdate()
        {
            // Runs after every Update this frame and mirrors Enforce; particles are not touched
            // here.
            if (state == null) return;

            // re-assert the overrides after other scripts have run this frame
            ApplyPosition(false);
            ApplyScale();
            ApplyTint();
            ApplyHitbox();
        }

        private void OnEnable()
        {
            // Skipped on the OnEnable that AddComponent triggers before Init has run; later
            // re-enables reapply everything.
            if (state != null && target != null)
                ApplyAll();
        }

        private void OnDestroy()
        {
            // Destroys the particle object this component created.
            if (particleEffect != null)
                Destroy(particleEffect.gameObject);
        }
    }
}
