/*
 * Locates an Isaac install and resolves sprite files inside its gfx folders. FindIsaacDir gives
 * the install folder or null, FindGfxRoots turns it into an ordered list of gfx folders that
 * exist, and the other lookups take that list and return the first match in root order, or null
 * when no root has one.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;

namespace RepentanceCards.Core
{
    /// <summary>
    /// Finds the player's own Isaac install and the sprites in it. Relative paths use '/', as in
    /// "ui/stage/playerportrait_isaac.png".
    /// </summary>
    internal static class IsaacLocator
    {
        private const string IsaacFolder = "The Binding of Isaac Rebirth";

        /// <summary>
        /// The configured folder when it exists, else Isaac beside the game in the same Steam library
        /// (steamapps/common), else in one of the library folders Steam lists there; null when none.
        /// </summary>
        public static string FindIsaacDir()
        {
            // A configured folder that does not exist is ignored and the search goes on.
            string configured = RepentancePlugin.IsaacInstallPath.Value;
            if (!string.IsNullOrEmpty(configured) && Directory.Exists(configured)) return configured;

            // Trailing separators are trimmed so GetDirectoryName returns the parent:
            // ".../steamapps/common/Game/" gives ".../steamapps/common".
            string common = Path.GetDirectoryName(Paths.GameRootPath.TrimEnd('/', '\\'));
            if (common == null) return null;
            string beside = Path.Combine(common, IsaacFolder);
            if (Directory.Exists(beside)) return beside;

            // libraryfolders.vdf is looked for in the parent of common, normally steamapps; a null
            // parent falls back to common itself.
            string libraries = Path.Combine(Path.GetDirectoryName(common) ?? common, "libraryfolders.vdf");
            if (!File.Exists(libraries)) return null;
            // Each quoted value after a "path" key is taken as a library root, tried in file
            // order; the first with Isaac under steamapps/common wins.
            foreach (Match m in Regex.Matches(File.ReadAllText(libraries), "\"path\"\\s+\"([^\"]+)\""))
            {
                // Backslashes appear doubled inside the file's quoted strings, so each pair is
                // turned back into one before the path is built.
                string dir = Path.Combine(m.Groups[1].Value.Replace("\\\\", "\\"), "steamapps", "common", IsaacFolder);
                if (Directory.Exists(dir)) return dir;
            }
            return null;
        }

        /// <summary>The gfx folders that exist, the extracted ones first.</summary>
        public static List<string> FindGfxRoots(string isaacDir)
        {
            // Order matters: extracted folders come before packed ones and dlc3 before base, and
            // every lookup takes the first root with a match.
            return new[]
            {
                Path.Combine(isaacDir, "extracted_resources", "resources-dlc3", "gfx"),
                Path.Combine(isaacDir, "extracted_resources", "resources", "gfx"),
                Path.Combine(isaacDir, "resources-dlc3", "gfx"),
                Path.Combine(isaacDir, "resources", "gfx")
            }.Where(Directory.Exists).ToList();
        }

        public static bool HasItemSprites(List<string> roots)
        {
            return roots.Any(r => FindIn(r, "items/collectibles", "*.png") != null);
        }

        public static string FindGfxFile(List<string> roots, string relative)
        {
            return roots.Select(r => Path.Combine(r, relative.Replace('/', Path.DirectorySeparatorChar)))
                        .FirstOrDefault(File.Exists);
        }

        public static string FindCollectible(List<string> roots, int id)
        {
            // The id is padded to three digits: id 7 searches for "collectibles_007_*.png".
            return roots.Select(r => FindIn(r, "items/collectibles", $"collectibles_{id:000}_*.png")).FirstOrDefault(p => p != null);
        }

        public static string FindTrinket(List<string> roots, int id)
        {
            return roots.Select(r => FindIn(r, "items/trinkets", $"trinket_{id:000}_*.png")).FirstOrDefault(p => p != null);
        }

        private static string FindIn(string root, string relativeDir, string pattern)
        {
            string dir = Path.Combine(root, relativeDir.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(dir)) return null;
            // Ordinal sorting fixes the choice when several files match, whatever order the file
            // system lists them in.
            return Directory.GetFiles(dir, pattern).OrderBy(f => f, System.StringComparer.Ordinal).FirstOrDefault();
        }
    }
}
