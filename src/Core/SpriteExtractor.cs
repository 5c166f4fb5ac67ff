/*
 * Extracts selected sprites from the game's packed archives by hard-linking the archives into a
 * staging tree, running the bundled ResourceExtractor.exe on it, and copying matching PNGs into
 * extracted_resources. StartInBackground runs Extract on a background thread. Another thread can
 * poll Running, Finished, Succeeded and Message to follow progress. The staging and output
 * directories are deleted before and after each run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace RepentanceCards.Core
{
    /// <summary>
    /// Stages the game's sprite archives in a clean directory, unpacks them
    /// with the ResourceExtractor tool, copies out the relevant item art, and
    /// removes the staging directory again.
    /// </summary>
    internal static class SpriteExtractor
    {
        /// <summary>
        /// Only these archives are staged. Any that are missing from the packed directory are
        /// skipped.
        /// </summary>
        private static readonly string[] Archives =
        {
            "graphics.a",
            "afterbirth.a",
            "afterbirthp.a",
            "repentance.a"
        };

        /// <summary>
        /// Running is set when a run starts and cleared when it ends. Finished becomes true only
        /// after Succeeded and Message have been written.
        /// </summary>
        public static volatile bool Running;
        public static volatile bool Finished;
        public static volatile bool Succeeded;
        public static string Message = "";

        /// <summary>
        /// Win32 hard link call. It returns false on failure, for example when the paths are on
        /// different volumes.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateHardLink(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);

        public static string ExtractorPath(string isaacDir)
        {
            return Path.Combine(Path.Combine(Path.Combine(isaacDir, "tools"), "ResourceExtractor"), "ResourceExtractor.exe");
        }

        /// <summary>
        /// Any exception from a malformed path is treated as "cannot extract".
        /// </summary>
        public static bool CanExtract(string isaacDir)
        {
            try
            {
                return !string.IsNullOrEmpty(isaacDir)
                    && File.Exists(ExtractorPath(isaacDir))
                    && Directory.Exists(Path.Combine(Path.Combine(isaacDir, "resources"), "packed"));
            }
            catch { return false; }
        }

        /// <summary>Runs the extraction on a background thread.</summary>
        public static void StartInBackground(string isaacDir)
        {
            // A call while a run is active is ignored.
            if (Running) return;
            Running = true;
            Finished = false;

            // A background thread does not keep the process alive on exit. Exceptions are turned
            // into a failed result with their message.
            var t = new Thread(() =>
            {
                try
                {
                    Succeeded = Extract(isaacDir);
                }
                catch (Exception e)
                {
                    Succeeded = false;
                    Message = e.Message;
                }
                finally
                {
                    Running = false;
                    Finished = true;
                }
            })
            { IsBackground = true };
            t.Start();
        }

        private static bool Extract(string isaacDir)
        {
            string extracted = Path.Combine(isaacDir, "extracted_resources");
            string staging = Path.Combine(extracted, "_rc_staging");
            string output = Path.Combine(extracted, "_rc_output");
            // Removes leftovers from an earlier run so the tool and the copy step see only this
            // run's files.
            SafeDelete(staging);
            SafeDelete(output);

            string packed = Path.Combine(Path.Combine(isaacDir, "resources"), "packed");

            // Stage the archives via hard links where possible (no copy)
            string stagingPacked = Path.Combine(Path.Combine(staging, "resources"), "packed");
            Directory.CreateDirectory(stagingPacked);
            bool linked = true;
            foreach (string archive in Archives)
            {
                string src = Path.Combine(packed, archive);
                if (!File.Exists(src)) continue;
                // If any link fails, staging is abandoned and the tool reads the game folder
                // directly. Links already made are removed by the later SafeDelete.
                if (!CreateHardLink(Path.Combine(stagingPacked, archive), src, IntPtr.Zero))
                {
                    linked = false;
                    break;
                }
            }
            string extractSource = linked ? staging : isaacDir;
            Directory.CreateDirectory(output);

            string exe = ExtractorPath(isaacDir);

            // Close the input and read both output streams async so the pipes
            // can't deadlock.
            var psi = new ProcessStartInfo
            {
                FileName = exe,
                Arguments = "\"" + extractSource + "\" \"" + output + "\"",
                WorkingDirectory = Path.GetDirectoryName(exe),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            bool timedOut = false;
            using (var p = new Process())
            {
                p.StartInfo = psi;
                // The empty handlers let the asynchronous reads drain both pipes, so the tool
                // cannot block on a full output buffer.
                p.OutputDataReceived += (s, e) => { };
                p.ErrorDataReceived += (s, e) => { };
                p.Start();
                try { p.StandardInput.Close(); } catch { }
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // Waits at most 10 minutes. On timeout the process is killed, and whatever it
                // already wrote is still copied.
                if (!p.WaitForExit(600000))
                {
                    try { p.Kill(); } catch { }
                    timedOut = true;
                }
            }

            // Copy the item sprites and player portraits out.
            // resources/gfx/items/{collectibles,trinkets},
            //   ui/stage/playerportrait_*, characters/costumes/character_0* (skin swatches)
            int copied = 0;
            // The same four copies run for both the base and the dlc3 resource trees.
            foreach (string dist in new[] { "resources", "resources-dlc3" })
            {
                string gfxOut = Path.Combine(Path.Combine(output, dist), "gfx");
                string gfxDest = Path.Combine(Path.Combine(extracted, dist), "gfx");

                copied += CopyMatching(
                    Path.Combine(Path.Combine(gfxOut, "items"), "collectibles"),
                    Path.Combine(Path.Combine(gfxDest, "items"), "collectibles"),
                    "*.png");

                copied += CopyMatching(
                    Path.Combine(Path.Combine(gfxOut, "items"), "trinkets"),
                    Path.Combine(Path.Combine(gfxDest, "items"), "trinkets"),
                    "*.png");

                copied += CopyMatching(
                    Path.Combine(Path.Combine(gfxOut, "ui"), "stage"),
                    Path.Combine(Path.Combine(gfxDest, "ui"), "stage"),
                    "playerportrait_*.png");

                copied += CopyMatching(
                    Path.Combine(Path.Combine(gfxOut, "characters"), "costumes"),
                    Path.Combine(Path.Combine(gfxDest, "characters"), "costumes"),
                    "character_0*.png");
            }

            SafeDelete(output);
            SafeDelete(staging);

            Message = string.Format("unpacked {0} item sprites", copied) + (timedOut ? " (ResourceExtractor timed out)" : "");
            // Success means at least one file was copied, even if the tool timed out.
            return copied > 0;
        }

        /// <summary>
        /// Overwrites existing files and skips the colour-suffixed variants. A missing source
        /// directory counts as zero copied.
        /// </summary>
        private static int CopyMatching(string from, string to, string pattern)
        {
            if (!Directory.Exists(from)) return 0;
            Directory.CreateDirectory(to);
            int n = 0;
            foreach (string file in Directory.GetFiles(from, pattern))
            {
                string name = Path.GetFileName(file);
                if (name.EndsWith("_black.png") || name.EndsWith("_blue.png") || name.EndsWith("_green.png") ||
                    name.EndsWith("_grey.png") || name.EndsWith("_red.png") || name.EndsWith("_white.png")) continue;
                File.Copy(file, Path.Combine(to, name), true);
                n++;
            }
            return n;
        }

        /// <summary>
        /// Failures are ignored, so a locked file can leave part of the directory in place.
        /// </summary>
        private static void SafeDelete(string dir)
        {
            try { if (Directory.Exists(dir)) Directory.Delete(dir, true); } catch { }
        }
    }
}
