/*
 * Draws a field of soft dots that drift upward inside a rectangle and fade in and out. Init
 * converts a world-space box into local coordinates and builds a container child holding a number
 * of dot objects scaled to the area. Each dot starts at a random point in its life, so the dots
 * are out of phase. Update then moves, fades and pulses each dot, and respawns it at a random spot
 * when its life ends. All dots share one lazily created sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace InscryptionUICustomizer
{
    /// <summary>
    /// Small world-space particle field made of SpriteRenderer dots.
    /// </summary>
    public class WorldParticleEffect : MonoBehaviour
    {
        private class Particle
        {
            public GameObject go;
            public SpriteRenderer sr;
            public Vector3 position;
            public Vector3 velocity;
            /// <summary>
            /// Seconds since the last spawn; when this reaches maxLife the dot respawns.
            /// </summary>
            public float life;
            public float maxLife;
            public float size;
        }

        private readonly List<Particle> particles = new List<Particle>();
        /// <summary>
        /// Static, so one texture and sprite serve every effect instance.
        /// </summary>
        private static Sprite dotSprite;
        private Transform container;
        private Vector3 areaCenter;
        private Vector3 areaSize;
        private Color baseColor = Color.white;

        public static Sprite DotSprite
        {
            get
            {
                if (dotSprite == null)
                {
                    dotSprite = CreateDotSprite();
                }
                return dotSprite;
            }
        }

        public void Init(Bounds worldArea, int sortingLayerId, int sortingOrder, Color color)
        {
            // Calling Init again rebuilds the field from scratch.
            if (container != null)
                Destroy(container.gameObject);

            particles.Clear();
            baseColor = color;

            // convert the world-space area to this object's local space
            Vector3 center = transform.InverseTransformPoint(worldArea.center);
            // The vector is converted rather than the point, so only scale and rotation apply.
            // Negative scales are made positive, z is flattened to 0, and each side is at least
            // 0.05.
            Vector3 size = transform.InverseTransformVector(worldArea.size);
            size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), 0f);
            if (size.x < 0.05f) size.x = 0.05f;
            if (size.y < 0.05f) size.y = 0.05f;

            areaCenter = center;
            areaSize = size;

            int layer = gameObject.layer;

            var host = new GameObject("UICustomizer_Particles");
            host.layer = layer;
            host.transform.SetParent(transform, false);
            container = host.transform;

            // The dot count grows with area: a 2 × 1 area gives 36, a 1 × 0.5 area gives 9, which
            // is raised to 16, and large areas cap at 48. Dot size is 5% of the shorter side (0.05
            // for a 2 × 1 area), kept between 0.01 and 0.08.
            int count = Mathf.Clamp((int)(size.x * size.y * 18f), 16, 48);
            float dotSize = Mathf.Clamp(Mathf.Min(size.x, size.y) * 0.05f, 0.01f, 0.08f);

            for (int i = 0; i < count; i++)
            {
                var go = new GameObject("UICustomizer_Particle");
                go.layer = layer;
                go.transform.SetParent(container, false);

                SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = DotSprite;
                sr.sortingLayerID = sortingLayerId;
                sr.sortingOrder = sortingOrder;

                var p = new Particle();
                p.go = go;
                p.sr = sr;
                p.size = dotSize * Random.Range(0.6f, 1.35f);
                p.maxLife = Random.Range(1.4f, 3.2f);
                // Starting each dot at a random point in its life keeps the dots from fading in
                // together.
                p.life = Random.Range(0f, p.maxLife);
                p.position = RandomPosition();
                // The drift is slightly sideways and always upward, in local units per second.
                p.velocity = new Vector3(Random.Range(-0.04f, 0.04f), Random.Range(0.04f, 0.16f), 0f);
                p.go.transform.localPosition = p.position;
                p.go.transform.localScale = new Vector3(p.size, p.size, 1f);
                particles.Add(p);
            }
        }

        private Vector3 RandomPosition()
        {
            return new Vector3(
                areaCenter.x + Random.Range(-0.5f, 0.5f) * areaSize.x,
                areaCenter.y + Random.Range(-0.5f, 0.5f) * areaSize.y,
                0f
            );
        }

        private void Update()
        {
            // Unscaled time keeps the dots moving even while the game's time scale is zero.
            float dt = Time.unscaledDeltaTime;

            for (int i = 0; i < particles.Count; i++)
            {
                Particle p = particles[i];
                // Dots whose objects have been destroyed are skipped.
                if (p.go == null) continue;

                p.life += dt;
                if (p.life >= p.maxLife)
                {
                    // A respawn keeps the dot's size but picks a new life, spot and drift.
                    p.life = 0f;
                    p.maxLife = Random.Range(1.4f, 3.2f);
                    p.position = RandomPosition();
                    p.velocity = new Vector3(Random.Range(-0.04f, 0.04f), Random.Range(0.04f, 0.16f), 0f);
                }

                p.position += p.velocity * dt;
                p.go.transform.localPosition = p.position;

                float t = p.life / p.maxLife;
                // The sine over the life rises from 0 to 1 and back. At mid-life (t of 0.5) alpha
                // is 0.85 of the base and the dot is 1.25 times its size. At the ends alpha is 0
                // and the dot is 0.75 times its size.
                float pulse = Mathf.Sin(t * Mathf.PI);
                Color c = baseColor;
                c.a = baseColor.a * pulse * 0.85f;
                p.sr.color = c;

                float s = p.size * (0.75f + 0.5f * pulse);
                p.go.transform.localScale = new Vector3(s, s, 1f);
            }
        }

        private void OnDestroy()
        {
            if (container != null)
                Destroy(container.gameObject);
        }

        private static Sprite CreateDotSprite()
        {
            var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            tex.name = "UICustomizer_Dot";
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            // HideAndDontSave keeps the shared texture alive across scene loads and out of saved
            // assets.
            tex.hideFlags = HideFlags.HideAndDontSave;

            var pixels = new Color32[32 * 32];
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float dx = (x + 0.5f) / 32f - 0.5f;
                    float dy = (y + 0.5f) / 32f - 0.5f;
                    // r is the distance from the texture center, scaled so that 1 reaches the
                    // middle of an edge. Alpha falls off as (1 − r)², so the corners are fully
                    // clear.
                    float r = Mathf.Sqrt(dx * dx + dy * dy) * 2f;
                    float alpha = Mathf.Clamp01(1f - r);
                    alpha *= alpha;
                    pixels[y * 32 + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply(false, false);

            // At 100 pixels per unit the dot is 0.32 units wide before each renderer's scale, and
            // it is centered on its pivot.
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = "UICustomizer_Dot";
            sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }
    }
}
