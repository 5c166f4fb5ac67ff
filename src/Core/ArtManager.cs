/*
 * Resolves card icon sprites, preferring PNGs read from an Isaac install's gfx roots and falling
 * back to icons embedded in the assembly. Init creates the hidden template root, decodes the
 * embedded icons and locates the install. If item or character sprites are missing there, Init may
 * start a background extraction. Tick runs on the main thread, picks up the extraction result,
 * rescans the roots and calls RefreshAll. RefreshAll clears the shared sprite cache, raises
 * SpritesRefreshed and re-resolves every Image handed out by GetArtTemplate. CardArtFitter then
 * sizes each icon inside its parent every frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace RepentanceCards.Core
{
    /// <summary>
    /// Loads card icons from the player's Isaac install when its sprites are available.
    /// If Isaac isn't there, the bundled icons are used instead.
    /// </summary>
    internal static class ArtManager
    {
        /// <summary>
        /// Embedded icons keyed by resource name with the namespace prefix and the .png suffix
        /// removed; LoadFallbacks fills it and later code only reads it.
        /// </summary>
        private static readonly Dictionary<string, Sprite> fallbackSprites = new Dictionary<string, Sprite>();
        /// <summary>
        /// One entry per card title, kept so RefreshAll can re-resolve each Image after extraction;
        /// a second template for the same title replaces the earlier entry.
        /// </summary>
        private static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        // The gfx roots found in the Isaac install.
        // Refreshed after the background extraction finishes.
        private static List<string> spriteRoots = new List<string>();

        /// <summary>
        /// Resolution inputs for one icon plus the Image that shows it; GetSprite builds a
        /// temporary one with no Image.
        /// </summary>
        private class Entry
        {
            public int IsaacId;     // 0 = none
            public int TrinketId;   // 0 = none
            public string GfxPath;  // relative path under gfx\, "" = none
            public string Fallback; // bundled icon used if Isaac has no sprite / isn't installed
            public Image Image;
        }

        /// <summary>
        /// Inactive parent for every art template, kept across scene loads; GetArtTemplate also
        /// uses its null state to tell whether Init has run.
        /// </summary>
        private static GameObject templateRoot;
        private static string isaacDir;
        private static bool initialized;
        /// <summary>
        /// Raised by RefreshAll before entries are re-resolved; an exception from a handler is
        /// swallowed there so the entries are still refreshed.
        /// </summary>
        public static event Action SpritesRefreshed;

        /// <summary>
        /// Evaluated on each read against the current roots, so it can become true after Tick
        /// replaces spriteRoots.
        /// </summary>
        public static bool IsaacSpritesAvailable => IsaacLocator.HasItemSprites(spriteRoots);

        public static void Init()
        {
            // The flag is set before any work, so Init runs at most once even if a later step
            // fails.
            if (initialized) return;
            initialized = true;

            templateRoot = new GameObject("RepentanceCards_ArtTemplates");
            // Deactivated so templates parented here are neither rendered nor updated, and
            // DontDestroyOnLoad keeps them alive across scene changes.
            templateRoot.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(templateRoot);

            // Bundled icons load before any early return, so Resolve has them even when Isaac
            // sprites are disabled or not found.
            LoadFallbacks();

            if (!RepentancePlugin.UseIsaacSprites.Value)
            {
                RepentancePlugin.Log.LogInfo("Isaac sprites disabled in config; using bundled icons.");
                return;
            }

            isaacDir = IsaacLocator.FindIsaacDir();
            if (isaacDir == null)
            {
                RepentancePlugin.Log.LogInfo("The Binding of Isaac was not found on this PC; using bundled icons.");
                return;
            }
            RepentancePlugin.Log.LogInfo("Found The Binding of Isaac at: " + isaacDir);

            // spriteRoots stays empty on every path that returned above, which makes
            // LoadIsaacSprite and LoadGfxTexture return null.
            spriteRoots = IsaacLocator.FindGfxRoots(isaacDir);
            bool hasItems = IsaacLocator.HasItemSprites(spriteRoots);
            // Character art counts as present only if both this portrait and this costume sheet
            // are found; the two files serve as probes for the whole set.
            bool hasChars = IsaacLocator.FindGfxFile(spriteRoots, "ui/stage/playerportrait_isaac.png") != null
                            && IsaacLocator.FindGfxFile(spriteRoots, "characters/costumes/character_001_isaac.png") != null;

            if (hasItems) RepentancePlugin.Log.LogInfo("Using Isaac sprites from: " +
                string.Join(" | ", spriteRoots.ToArray()));

            // Both sets are already on disk, so no extraction is needed.
            if (hasItems && hasChars) return;

            // Extraction starts when either set is missing; if it can't run and only character art
            // is missing, item sprites are still used and nothing is logged.
            if (RepentancePlugin.AutoExtractIsaacSprites.Value && SpriteExtractor.CanExtract(isaacDir))
            {
                RepentancePlugin.Log.LogInfo("Some Isaac sprites are still packed; running Isaac's " +
                                             "ResourceExtractor in the background...");
                // Runs off the main thread; Tick collects its result later.
                SpriteExtractor.StartInBackground(isaacDir);
            }
            else if (!hasItems)
            {
                RepentancePlugin.Log.LogInfo("Isaac's sprites are packed and auto-extract is off/unavailable; using bundled icons.");
            }
        }

        /// <summary>Main-thread Unity calls aren't allowed from the extraction thread, so pick the result up here each frame.</summary>
        public static void Tick()
        {
            // Finished is a one-shot flag: clearing it here means each extraction result is
            // handled once.
            if (!SpriteExtractor.Finished) return;
            SpriteExtractor.Finished = false;
            if (SpriteExtractor.Succeeded)
            {
                // Roots are rescanned because extraction may have written files into gfx folders
                // that weren't found before.
                spriteRoots = IsaacLocator.FindGfxRoots(isaacDir);
                RepentancePlugin.Log.LogInfo("Isaac ResourceExtractor finished: " + SpriteExtractor.Message);
                // RefreshAll drops the nulls cached before extraction, so the new files are
                // actually read.
                RefreshAll();
            }
            else
            {
                RepentancePlugin.Log.LogWarning("Isaac ResourceExtractor did not produce sprites: " + SpriteExtractor.Message);
            }
        }

        private static void LoadFallbacks()
        {
            var asm = typeof(ArtManager).Assembly;
            foreach (var res in asm.GetManifestResourceNames())
            {
                // Only PNG resources under this namespace are used; the key is the text between
                // the prefix and the four-character ".png", e.g.
                // "RepentanceCards.Resources.generic.png" gives "generic".
                if (!res.StartsWith("RepentanceCards.Resources.") || !res.EndsWith(".png")) continue;
                string name = res.Substring(
                    "RepentanceCards.Resources.".Length, res.Length - "RepentanceCards.Resources.".Length - 4);
                using (Stream s = asm.GetManifestResourceStream(res))
                {
                    if (s == null) continue;
                    // Stream.Read may return fewer bytes than asked, so it loops until the buffer
                    // is full or the stream ends; if the stream ends early, the rest of the buffer
                    // stays zero.
                    byte[] data = new byte[s.Length];
                    int read = 0;
                    while (read < data.Length)
                    {
                        int n = s.Read(data, read, data.Length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                    Sprite sp = MakeSprite(data, FilterMode.Point);
                    // A resource that fails to decode is skipped and gets no key.
                    if (sp != null) fallbackSprites[name] = sp;
                }
            }
            RepentancePlugin.Log.LogInfo($"Loaded {fallbackSprites.Count} bundled icons.");
        }

        /// <summary>
        /// Raw Isaac items are drawn on a big empty canvas, so they're trimmed to their opaque pixels.
        /// </summary>
        private static Sprite MakeSprite(byte[] bytes, FilterMode filter)
        {
            // The 2x2 size is a placeholder: LoadImage resizes the texture to the PNG's dimensions
            // and returns false if the bytes can't be decoded.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!tex.LoadImage(bytes)) return null;
            tex.filterMode = filter;
            tex.wrapMode = TextureWrapMode.Clamp;
            // Pivot at the centre and 100 pixels per unit; the rect from TrimRect cuts away the
            // empty canvas around the icon.
            return Sprite.Create(tex, TrimRect(tex), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>Rect of all non-transparent pixels (with a 1px margin so edges don't clip).</summary>
        private static Rect TrimRect(Texture2D tex)
        {
            try
            {
                // Unity's pixel rows run bottom to top, the same origin Rect uses, so the x/y
                // found below map straight onto the sprite rect.
                Color32[] px = tex.GetPixels32();
                int w = tex.width, h = tex.height;
                // Starts as an inverted box that any counted pixel widens.
                int minX = w, minY = h, maxX = -1, maxY = -1;
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        // Pixels with alpha below 8 out of 255 don't count as content.
                        if (px[y * w + x].a < 8) continue;
                        if (x < minX) minX = x;
                        if (x > maxX) maxX = x;
                        if (y < minY) minY = y;
                        if (y > maxY) maxY = y;
                    }
                // maxX still -1 means no pixel passed the test, so a fully transparent image keeps
                // its full size instead of producing an empty rect.
                if (maxX < 0) return new Rect(0, 0, w, h);
                // Grows the box by one pixel on each side, clamped to the texture. For a 64x64
                // texture with content at x 10..20 and y 5..30, the box becomes x 9..21 and y
                // 4..31, i.e. Rect(9, 4, 13, 28).
                minX = Mathf.Max(0, minX - 1); minY = Mathf.Max(0, minY - 1);
                maxX = Mathf.Min(w - 1, maxX + 1); maxY = Mathf.Min(h - 1, maxY + 1);
                return new Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
            }
            catch
            {
                // Any failure while reading pixels falls back to the untrimmed texture.
                return new Rect(0, 0, tex.width, tex.height);
            }
        }

        /// <summary>Item/trinket sprite from the user's Isaac resources, cached per id.</summary>
        private static Sprite LoadIsaacSprite(int id, int trinketId)
        {
            // With no roots, nothing is looked up or cached.
            if (spriteRoots.Count == 0) return null;
            // A trinket id takes precedence over the collectible id; the prefixes keep both id
            // spaces apart in the shared cache, e.g. trinket 5 is "t5" and collectible 5 is "c5".
            string key = trinketId > 0 ? "t" + trinketId : "c" + id;
            // Null results are cached too, so a missing file is not searched for again until
            // RefreshAll clears the cache.
            if (isaacSpriteCache.TryGetValue(key, out var cached)) return cached;
            Sprite result = null;
            try
            {
                string path = trinketId > 0 ? IsaacLocator.FindTrinket(spriteRoots, trinketId) : IsaacLocator.FindCollectible(spriteRoots, id);
                // Read or decode errors are logged below and cached as null, like a missing file.
                if (path != null) result = MakeSprite(File.ReadAllBytes(path), FilterMode.Point);
            }
            catch (Exception e) { RepentancePlugin.Log.LogWarning($"Could not load Isaac sprite {key}: {e.Message}"); }
            isaacSpriteCache[key] = result;
            return result;
        }

        /// <summary>Decode a PNG found under one of the gfx roots.</summary>
        private static Texture2D LoadGfxTexture(string relative)
        {
            if (spriteRoots.Count == 0 || string.IsNullOrEmpty(relative)) return null;
            try
            {
                string path = IsaacLocator.FindGfxFile(spriteRoots, relative);
                if (path == null) return null;
                // The texture is returned untrimmed and uncached; LoadGfxSprite and
                // BuildCharacterHead cache what they build from it.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!tex.LoadImage(File.ReadAllBytes(path))) return null;
                tex.filterMode = FilterMode.Point;
                tex.wrapMode = TextureWrapMode.Clamp;
                return tex;
            }
            catch (Exception e) { RepentancePlugin.Log.LogWarning($"Could not load Isaac file {relative}: {e.Message}"); }
            return null;
        }

        /// <summary>
        /// Cached under "g:" plus the path in the same dictionary as item and head sprites; the
        /// sprite is trimmed like item icons. A null or empty path returns null without caching.
        /// </summary>
        public static Sprite LoadGfxSprite(string relative)
        {
            if (string.IsNullOrEmpty(relative)) return null;
            string key = "g:" + relative;
            if (isaacSpriteCache.TryGetValue(key, out var cached)) return cached;
            var tex = LoadGfxTexture(relative);
            Sprite result = tex != null ? Sprite.Create(tex, TrimRect(tex), new Vector2(0.5f, 0.5f), 100f) : null;
            isaacSpriteCache[key] = result;
            return result;
        }

        /// <summary>
        /// The 32x32 head from the top-left of a character's skin sheet, with an optional
        /// costume sheet layered on top.
        /// </summary>
        public static Sprite BuildCharacterHead(string skinFile, string costumeFile)
        {
            // The key combines both file names, so the same skin with and without a costume gives
            // separate entries; a null costume yields "h:skin|".
            if (string.IsNullOrEmpty(skinFile)) return null;
            string key = "h:" + skinFile + "|" + costumeFile;
            if (isaacSpriteCache.TryGetValue(key, out var cached)) return cached;
            Sprite result = null;
            try
            {
                var skin = LoadGfxTexture("characters/costumes/" + skinFile);
                // A missing sheet, or one smaller than 32x32, leaves the result null, and that
                // null is cached.
                if (skin != null && skin.width >= 32 && skin.height >= 32)
                {
                    // GetPixels counts y from the bottom, so height - 32 selects the top rows; a
                    // 256x256 sheet reads x 0..31, y 224..255.
                    var pixels = skin.GetPixels(0, skin.height - 32, 32, 32);
                    // Costume lies exactly over the skin.
                    if (!string.IsNullOrEmpty(costumeFile))
                    {
                        var overlay = LoadGfxTexture("characters/costumes/" + costumeFile);
                        // A missing or too-small costume is ignored and the bare skin head is
                        // used.
                        if (overlay != null && overlay.width >= 32 && overlay.height >= 32)
                        {
                            var top = overlay.GetPixels(0, overlay.height - 32, 32, 32);
                            // Alpha "over" compositing per pixel: colour = top*a + skin*(1-a),
                            // alpha = a + skin.a*(1-a). Red at alpha 0.5 over opaque blue gives
                            // (0.5, 0, 0.5) with alpha 1; fully transparent costume pixels are
                            // skipped.
                            for (int i = 0; i < pixels.Length; i++)
                            {
                                float a = top[i].a;
                                if (a <= 0f) continue;
                                var b = pixels[i];
                                pixels[i] = new Color(top[i].r * a + b.r * (1 - a),
                                                      top[i].g * a + b.g * (1 - a),
                                                      top[i].b * a + b.b * (1 - a), a + b.a * (1 - a));
                            }
                        }
                    }
                    var head = new Texture2D(32, 32, TextureFormat.RGBA32, false);
                    head.SetPixels(pixels);
                    head.filterMode = FilterMode.Point;
                    head.wrapMode = TextureWrapMode.Clamp;
                    // Apply uploads the SetPixels data; without it the sprite would not show the
                    // new pixels.
                    head.Apply();
                    // Untrimmed 32x32 rect at 32 pixels per unit, with the pivot slightly below
                    // centre at y 0.45.
                    result = Sprite.Create(head, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.45f), 32f);
                }
            }
            catch (Exception e) { RepentancePlugin.Log.LogWarning($"Could not build character head {skinFile}: {e.Message}"); }
            // Failures are cached as null too, until RefreshAll clears the cache.
            isaacSpriteCache[key] = result;
            return result;
        }

        /// <summary>
        /// Tries the explicit gfx path, then the item or trinket id, then the card's named
        /// fallback, then the bundled "generic" icon. It returns null only if every step fails and
        /// no "generic" icon was bundled. While spriteRoots is empty, the first two steps yield
        /// null.
        /// </summary>
        private static Sprite Resolve(Entry e)
        {
            Sprite sp = null;
            if (!string.IsNullOrEmpty(e.GfxPath)) // exact portrait, compositing, or direct item-skin file
                sp = LoadGfxSprite(e.GfxPath);
            if (sp == null && (e.IsaacId > 0 || e.TrinketId > 0))
                sp = LoadIsaacSprite(e.IsaacId, e.TrinketId);
            if (sp == null && e.Fallback != null)
                fallbackSprites.TryGetValue(e.Fallback, out sp);
            if (sp == null) fallbackSprites.TryGetValue("generic", out sp);
            return sp;
        }

        /// <summary>
        /// Resolves without storing an Entry, so RefreshAll never updates the returned sprite.
        /// </summary>
        public static Sprite GetSprite(int isaacId, string fallback)
        {
            return Resolve(new Entry { IsaacId = isaacId, Fallback = fallback });
        }

        /// <summary>
        /// Returns an inactive template GameObject containing a centered icon Image named
        /// "Art", used as CardInfo.cardArt. Keeps its aspect ratio inside the card area.
        /// </summary>
        public static GameObject GetArtTemplate(IsaacCard card)
        {
            // Initialises lazily if called first; Init always creates templateRoot before any of
            // its returns.
            if (templateRoot == null) Init();
            var go = new GameObject("IsaacArt_" + card.Title, typeof(RectTransform));
            go.transform.SetParent(templateRoot.transform, false);

            var img = go.AddComponent<Image>();
            // preserveAspect keeps trimmed, non-square icons undistorted inside CardArtFitter's
            // square, and UI raycasts don't hit the icon.
            img.preserveAspect = true;
            img.raycastTarget = false;

            // The fitter only runs while the object is active, not while it sits under the
            // inactive templateRoot.
            go.AddComponent<CardArtFitter>();

            var entry = new Entry
            {
                IsaacId = card.IsaacId,
                TrinketId = card.IsaacTrinketId,
                GfxPath = card.IsaacArtPath,
                Fallback = card.FallbackArt,
                Image = img
            };
            img.sprite = Resolve(entry);
            // Keyed by title so RefreshAll can later swap this Image's sprite.
            entries[card.Title] = entry;
            return go;
        }

        private static void RefreshAll()
        {
            // Clears the nulls recorded while files were still packed.
            isaacSpriteCache.Clear(); // re-read files: the extractor may have finished extracting item sheets
            try { SpritesRefreshed?.Invoke(); } catch { }
            // Unity's null check treats destroyed Images as null, so those are skipped.
            foreach (var e in entries.Values)
                if (e.Image != null) e.Image.sprite = Resolve(e);
        }

        /// <summary>
        /// Shared cache for items ("c"/"t"), gfx files ("g:") and heads ("h:"); as a static
        /// readonly field with an initializer it is set before any method of the class runs.
        /// </summary>
        private static readonly Dictionary<string, Sprite> isaacSpriteCache = new Dictionary<string, Sprite>();
    }

    /// <summary>
    /// Positions the icon as a centered square inside the card's art area, re-applied every frame.
    /// </summary>
    internal class CardArtFitter : MonoBehaviour
    {
        /// <summary>
        /// Static, so the parent layout is logged once per process, by the first fitter that has a
        /// RectTransform parent.
        /// </summary>
        private static bool loggedLayout;

        private void Start() => Apply();
        /// <summary>
        /// Re-applied every frame after Update, so any other change to this rect during the frame
        /// is overwritten.
        /// </summary>
        private void LateUpdate() => Apply();

        private void Apply()
        {
            try
            {
                var rt = (RectTransform)transform;
                var parent = transform.parent as RectTransform;
                if (!loggedLayout && parent != null)
                {
                    loggedLayout = true;
                    RepentancePlugin.Log.LogInfo($"Card layout: art parent '{parent.name}' rect={parent.rect} " +
                        $"pivot={parent.pivot} anchoredPos={parent.anchoredPosition} localScale={parent.localScale}; " +
                        $"grandparent '{parent.parent?.name}'");
                }
                // Config entries may be null if not yet bound; the defaults 0.64 and 0 then apply.
                float artScale = RepentancePlugin.ArtScale != null ? RepentancePlugin.ArtScale.Value : 0.64f;
                float offsetY = RepentancePlugin.ArtOffsetY != null ? RepentancePlugin.ArtOffsetY.Value : 0f;
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.localScale = Vector3.one;
                rt.localRotation = Quaternion.identity;
                float w = parent != null ? parent.rect.width : 0f;
                float h = parent != null ? parent.rect.height : 0f;
                // A parent of 1 unit or less per side (or none) gets a fixed 500x500 centred
                // fallback.
                if (w > 1f && h > 1f)
                {
                    // Side = shorter parent side times ArtScale; a 400x300 area at 0.64 gives
                    // 192x192, and ArtOffsetY 0.1 shifts it up by 30.
                    float size = Mathf.Min(w, h) * artScale;
                    rt.sizeDelta = new Vector2(size, size);
                    rt.anchoredPosition = new Vector2(0f, h * offsetY);
                }
                else
                {
                    rt.sizeDelta = new Vector2(500f, 500f);
                    rt.anchoredPosition = Vector2.zero;
                }
            }
            catch (Exception e)
            {
                RepentancePlugin.Log.LogWarning("Art layout failed: " + e.Message);
                // Disabling the component stops the warning from repeating every frame.
                enabled = false;
            }
        }
    }
}
