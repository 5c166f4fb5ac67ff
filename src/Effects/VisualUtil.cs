/*
 * Builds procedural sprites and the small per-player components drawn around a player. VisualUtil
 * generates two white, alpha-only sprites on first use and caches them in static fields.
 * CopySorting gives each new renderer a sorting order set relative to the player's frontmost
 * renderer. MantleVisual, FamiliarVisual and CharacterHeadVisual are built through static Create
 * factories that attach to or reference an IsaacPlayerState, and then update themselves every
 * frame. GodheadAura builds its glow in Start and deals periodic area damage from Update, but only
 * on the owner's client or in offline mode.
 */
using System.Linq;
using UnityEngine;
using RepentanceCards.Core;

namespace RepentanceCards.Effects
{
    internal static class VisualUtil
    {
        /// <summary>
        /// Built on the first read of Ring and reused by every later caller.
        /// </summary>
        private static Sprite ring;
        private static Sprite softCircle;

        public static Sprite Ring
        {
            get
            {
                if (ring != null) return ring;
                var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
                // The centre of a 128-pixel grid lies between pixels 63 and 64, so 63.5 keeps the
                // shape symmetric. The d below is the distance from the centre, normalised so the
                // midpoint of an edge is 1.
                float c = 63.5f;
                for (int y = 0; y < 128; y++)
                    for (int x = 0; x < 128; x++)
                    {
                        float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
                        // Alpha is 1 at d 0.9 and falls linearly to 0 at d 0.82 and 0.98. For
                        // example, d 0.86 gives 1 - 0.04/0.08 = 0.5.
                        float r = Mathf.Clamp01(1f - Mathf.Abs(d - 0.9f) / 0.08f); // rim band
                        float fill = Mathf.Clamp01(1f - d) * 0.18f;               // faint inner fill
                        // The larger of rim and fill wins. Pixels at d 1 or more, including the
                        // corners, get alpha 0.
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Max(r, d < 1f ? fill : 0f)));
                    }
                // Apply uploads the SetPixel writes to the GPU; without it the sprite would not
                // show the drawn pixels.
                tex.Apply();
                // At 64 pixels per unit, the 128-pixel ring is two world units wide at scale 1,
                // centred on its pivot.
                ring = Sprite.Create(tex, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f), 64f);
                return ring;
            }
        }

        public static Sprite SoftCircle
        {
            get
            {
                if (softCircle != null) return softCircle;
                var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                float c = 31.5f;
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
                        // Squaring makes alpha fall off faster away from the centre: d 0.5 gives
                        // 0.25.
                        float a = Mathf.Clamp01(1f - d);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, a * a));
                    }
                tex.Apply();
                // At 32 pixels per unit this sprite is also two units across, so a scale of r
                // gives a circle of radius r.
                softCircle = Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 32f);
                return softCircle;
            }
        }

        /// <summary>Puts the target on the sorting layer of the source's frontmost renderer, offset by orderOffset.</summary>
        public static void CopySorting(SpriteRenderer target, GameObject source, int orderOffset)
        {
            // Passing true includes inactive children, so hidden renderers can still decide the
            // order.
            var srs = source.GetComponentsInChildren<SpriteRenderer>(true);
            if (srs.Length == 0)
            {
                // With no renderers, the target keeps its own layer and gets a fixed order of 100.
                target.sortingOrder = 100;
                return;
            }
            // Picks the highest sortingOrder across all renderers, whatever their layer; ties go
            // to the first one found.
            var frontmost = srs.OrderByDescending(r => r.sortingOrder).First();
            target.sortingLayerID = frontmost.sortingLayerID;
            target.sortingOrder = frontmost.sortingOrder + orderOffset;
        }
    }

    /// <summary>Pulsing guard ring around the player while their Holy Mantle is up.</summary>
    public class MantleVisual : MonoBehaviour
    {
        private SpriteRenderer sr;
        /// <summary>
        /// visible stores the requested state. breaking hands the renderer to the burst animation
        /// until it ends.
        /// </summary>
        private bool visible;
        private bool breaking;

        public static MantleVisual Create(IsaacPlayerState owner)
        {
            var go = new GameObject("HolyMantleBubble");
            go.transform.SetParent(owner.transform, false);
            go.transform.localPosition = Vector3.zero;
            // Parented with local position zero, so the bubble follows the player. Scale 1.35
            // makes the two-unit ring 2.7 units wide in the player's space.
            go.transform.localScale = Vector3.one * 1.35f;
            var v = go.AddComponent<MantleVisual>();
            v.sr = go.AddComponent<SpriteRenderer>();
            v.sr.sprite = VisualUtil.Ring;
            v.sr.color = new Color(0.85f, 0.95f, 1f, 0.75f);
            // Offset 5 draws the bubble above the player's frontmost renderer.
            VisualUtil.CopySorting(v.sr, owner.gameObject, 5);
            return v;
        }

        public void SetVisible(bool v)
        {
            visible = v;
            // During a break only the flag changes here; BreakRoutine applies it when the
            // animation finishes.
            if (!breaking && sr != null) sr.enabled = v;
        }

        private void Update()
        {
            if (breaking || sr == null || !visible) return;
            // Alpha swings between 0.5 and 0.8, with one cycle about every 1.57 seconds (2π/4).
            float pulse = 0.65f + 0.15f * Mathf.Sin(Time.time * 4f);
            sr.color = new Color(0.85f, 0.95f, 1f, pulse);
        }

        public void Break()
        {
            // Coroutines can't start on an inactive object, so a break there plays no animation.
            if (!gameObject.activeInHierarchy) return;
            StartCoroutine(BreakRoutine());
        }

        private System.Collections.IEnumerator BreakRoutine()
        {
            // Forces the ring on, so the burst shows even if the mantle is now hidden; it also
            // pauses the pulse in Update.
            breaking = true;
            sr.enabled = true;
            float t = 0f;
            var start = transform.localScale;
            while (t < 0.35f)
            {
                t += Time.deltaTime;
                // Over 0.35 s the ring grows to 1.8 times its starting scale and fades from opaque
                // white to clear. Halfway, k = 0.5 gives 1.4x scale and alpha 0.5.
                float k = t / 0.35f;
                transform.localScale = start * (1f + k * 0.8f);
                sr.color = new Color(1f, 1f, 1f, 1f - k);
                yield return null;
            }
            // Restores the scale and the latest SetVisible state; the next Update brings back the
            // pulsing tint.
            transform.localScale = start;
            breaking = false;
            sr.enabled = visible;
        }
    }

    /// <summary>A small sprite that follows its owner. Client-local, cosmetic.</summary>
    public class FamiliarVisual : MonoBehaviour
    {
        /// <summary>
        /// Combined with the owner's state in LateUpdate. Setting it false hides the sprite without
        /// destroying it.
        /// </summary>
        public bool Enabled = true;
        private IsaacPlayerState owner;
        private SpriteRenderer sr;
        /// <summary>
        /// SmoothDamp's running velocity, carried from frame to frame.
        /// </summary>
        private Vector3 velocity;

        public static FamiliarVisual Create(IsaacPlayerState owner, Sprite sprite)
        {
            // Not parented, so the familiar trails its owner through SmoothDamp rather than moving
            // rigidly with it.
            var go = new GameObject("IsaacFamiliar");
            var f = go.AddComponent<FamiliarVisual>();
            f.owner = owner;
            f.sr = go.AddComponent<SpriteRenderer>();
            f.sr.sprite = sprite;
            if (sprite != null)
            {
                float size = sprite.bounds.size.y;
                // Scales the sprite to 1.1 world units tall; for example, a sprite 2.2 units tall
                // gets scale 0.5. Near-zero heights keep scale 1.
                go.transform.localScale = Vector3.one * (size > 0.001f ? 1.1f / size : 1f);
            }
            VisualUtil.CopySorting(f.sr, owner.gameObject, 4);
            f.SnapToOwner();
            return f;
        }

        private Vector3 Target()
        {
            var p = owner.transform.position;
            // The hover point sits up and to the left of the owner and bobs ±0.15 units.
            return p + new Vector3(-1.3f, 1.1f + Mathf.Sin(Time.time * 3f) * 0.15f, 0f);
        }

        /// <summary>Call right after the owner is teleported, or the orb trails across the map.</summary>
        public void SnapToOwner()
        {
            if (owner != null) transform.position = Target();
        }

        private void LateUpdate()
        {
            // Unity's null check is true once the owner is destroyed, and the familiar then
            // removes itself.
            if (owner == null)
            {
                Destroy(gameObject);
                return;
            }
            var data = owner.data;
            bool alive = Enabled && data != null && data.isPlaying && !data.dead && owner.gameObject.activeInHierarchy;
            if (sr.enabled != alive)
            {
                sr.enabled = alive;
                // On reappearing it jumps straight to the target instead of gliding in from where
                // it was hidden.
                if (alive) SnapToOwner();
            }
            if (!alive) return;
            // A smooth time of 0.12 s keeps it lagging slightly behind the bobbing target.
            transform.position = Vector3.SmoothDamp(transform.position, Target(), ref velocity, 0.12f);
        }
    }

    /// <summary>Soft halo around a player with God's Head. Damages nearby living enemies.</summary>
    public class GodheadAura : MonoBehaviour
    {
        public Player owner;
        public int stacks = 1;
        /// <summary>
        /// Counts down from 0, so the first Update ticks at once.
        /// </summary>
        private float timer;
        private const float Radius = 2.2f;
        private const float TickSeconds = 0.25f;
        private const float DamagePerTick = 5f;
        private const float RadiusPerStack = 0.25f;

        private void Start()
        {
            // visual (cosmetic, local to whoever spawned it)
            try
            {
                var glow = new GameObject("GodheadGlow");
                glow.transform.SetParent(transform, false);
                glow.transform.localPosition = Vector3.zero;
                // Each extra stack adds 25% to the radius; 3 stacks give 2.2 × 1.5 = 3.3.
                float worldR = Radius * (1f + RadiusPerStack * (stacks - 1));
                var ls = transform.lossyScale;
                // Divides out the parent's x scale so the glow's world radius equals worldR. This
                // runs once, so later changes to stacks don't resize the glow.
                float scale = Mathf.Abs(ls.x) > 0.0001f ? worldR / ls.x : worldR;
                glow.transform.localScale = Vector3.one * scale;
                var sr = glow.AddComponent<SpriteRenderer>();
                sr.sprite = VisualUtil.SoftCircle;
                sr.color = new Color(1f, 0.95f, 0.6f, 0.35f);
                sr.sortingOrder = 50;
            }
            catch { }
        }

        private void Update()
        {
            timer -= TimeHandler.deltaTime;
            if (timer > 0f) return;
            // The timer is reset rather than carried over, so ticks are at least 0.25 s apart and
            // a long frame still deals only one tick.
            timer = TickSeconds;

            if (owner == null || owner.data == null || owner.data.view == null) return;
            // damage is decided by the owner's client and synced via the synced damage call
            if (!owner.data.view.IsMine && !Photon.Pun.PhotonNetwork.OfflineMode) return;
            if (PlayerManager.instance == null) return;

            // Recomputed every tick, so a change to stacks affects damage at once.
            float radius = Radius * (1f + RadiusPerStack * (stacks - 1));
            foreach (var other in PlayerManager.instance.players)
            {
                if (!EnemyUtil.IsAliveEnemy(owner, other)) continue;
                var diff = (Vector2)(other.transform.position - transform.position);
                if (diff.magnitude > radius) continue;
                // Enemies that are blocking take no damage on this tick.
                if (other.data.block != null && other.data.block.IsBlocking()) continue;
                // Damage points away from the aura. An enemy exactly at the centre gets
                // Vector2.up, because a zero vector can't be normalised.
                Vector2 dir = diff.sqrMagnitude > 0.0001f ? diff.normalized : Vector2.up;
                // 5 damage per stack per tick: 2 stacks deal 10 every 0.25 s, which is 40 per
                // second.
                other.data.healthHandler.CallTakeDamage(dir * (DamagePerTick * stacks), transform.position, null, owner, true);
            }
        }
    }

    /// <summary>The owner's actual Isaac character head, drawn over their player (own client only).</summary>
    public class CharacterHeadVisual : MonoBehaviour
    {
        private SpriteRenderer sr;
        private CharacterData data;
        public string Key;

        public static CharacterHeadVisual Create(IsaacPlayerState owner, Sprite head, string key)
        {
            var go = new GameObject("IsaacCharacterHead");
            go.transform.SetParent(owner.transform, false);
            var v = go.AddComponent<CharacterHeadVisual>();
            v.data = owner.data;
            v.sr = go.AddComponent<SpriteRenderer>();
            v.sr.sprite = head;
            v.Key = key;
            VisualUtil.CopySorting(v.sr, owner.gameObject, 8);
            return v;
        }

        /// <summary>
        /// Swaps the sprite in place; the next LateUpdate rescales to the new sprite's width.
        /// </summary>
        public void Set(Sprite head, string key)
        {
            sr.sprite = head;
            Key = key;
        }

        private void LateUpdate()
        {
            if (sr == null || sr.sprite == null || data == null) return;
            // fit the head across the player's body (its collider is the player's width)
            float bodyWidth = 1.2f;
            // Falls back to 1.2 units if there is no collider or reading its bounds throws.
            try { if (data.mainCol != null) bodyWidth = data.mainCol.bounds.size.x; } catch { }
            float spriteWidth = sr.sprite.bounds.size.x;
            var parent = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
            float target = bodyWidth * 1.45f;
            // Sizes the head to 1.45 times the body width in world space, dividing out the
            // parent's x scale. Body 1.0, sprite 2.0 and parent 0.5 give s = 1.45 / (2 × 0.5) =
            // 1.45.
            float s = spriteWidth > 0.0001f && Mathf.Abs(parent.x) > 0.0001f ? target / (spriteWidth * parent.x) : 1f;
            transform.localScale = new Vector3(s, s, 1f);
            transform.localPosition = Vector3.zero;
            // World rotation is reset every frame, so the head stays upright even if the player
            // rotates.
            transform.rotation = Quaternion.identity;
            // When aim is nearly vertical, the last facing is kept to avoid flicker.
            if (data.input != null && Mathf.Abs(data.input.aimDirection.x) > 0.1f)
                sr.flipX = data.input.aimDirection.x < 0f;
        }
    }
}
