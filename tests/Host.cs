global using System;
global using System.IO;
global using System.Linq;
global using Xunit;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using BigGustave;

/// <summary>Plays a script in the example host inside a game folder and returns what it printed.</summary>
static class Host
{
    public const string Isaac = "The Binding of Isaac Rebirth";

    public static string TempDir(params string[] parts)
    {
        var dir = Path.Combine(new[] { Path.GetTempPath(), "rc-tests", Guid.NewGuid().ToString("N")[..10] }.Concat(parts).ToArray());
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Runs the script (one command a line) with the optional cfg text in the game folder.
    /// "@until TEXT" keeps the game running (waits of 0.1 s) until TEXT was printed.
    /// </summary>
    public static string Run(string script, string cfg = null, string game = null)
    {
        game ??= TempDir();
        if (cfg != null)
        {
            var dir = Directory.CreateDirectory(Path.Combine(game, "BepInEx", "config")).FullName;
            File.WriteAllText(Path.Combine(dir, "com.repentancecards.rounds.isaac.cfg"), cfg);
        }
        var psi = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = game, UseShellExecute = false,
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        var output = new StringBuilder();
        string Text() { lock (output) return output.ToString(); }
        using var p = Process.Start(psi)!;
        p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        var deadline = DateTime.UtcNow.AddSeconds(60);
        foreach (var line in script.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            if (!line.StartsWith("@until ")) p.StandardInput.WriteLine(line);
            else
                while (!Text().Contains(line[7..]) && DateTime.UtcNow < deadline)
                {
                    p.StandardInput.WriteLine("wait 0.1");
                    p.StandardInput.Flush();
                    System.Threading.Thread.Sleep(20);
                }
        }
        p.StandardInput.Close();
        if (!p.WaitForExit(60_000)) { p.Kill(true); throw new TimeoutException(Text()); }
        p.WaitForExit();
        return Text();
    }

    /// <summary>The output after the echo of the given command (its n-th occurrence, from 1).</summary>
    public static string After(string output, string command, int n = 1)
    {
        int at = -1;
        for (int i = 0; i < n; i++) at = output.IndexOf("> " + command + "\n", at + 1, StringComparison.Ordinal);
        Assert.True(at >= 0, $"no '{command}' #{n} in\n{output}");
        return output[at..];
    }

    /// <summary>The output of one command: from its echo to the next echo.</summary>
    public static string Of(string output, string command, int n = 1)
    {
        var rest = After(output, command, n);
        int next = rest.IndexOf("\n> ", StringComparison.Ordinal);
        return next < 0 ? rest : rest[..(next + 1)];
    }

    /// <summary>Damages of the shots printed for the player, real or simulated.</summary>
    public static float[] Shots(string output, int player, bool simulated = false)
        => Regex.Matches(output, $@"\[shot\] player {player}{(simulated ? " \\(simulated\\)" : "")} damage ([\d.]+)")
            .Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();

    public static string[] Offered(string output, int player = 0, int n = 1)
        => Of(output, "offer " + player, n).Split("offered: ")[1].Trim().Split(", ");

    /// <summary>The lines of a text, without the host's echoes and the plug-in's log.</summary>
    public static string[] Shown(string text)
        => text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith("> ") && !l.StartsWith("[")).ToArray();

    /// <summary>
    /// A PNG of w x h, transparent but for an opaque ow x oh block at (x, y) and one faint
    /// (alpha 5) pixel in the far corner, which trimming must ignore.
    /// </summary>
    public static void Png(string path, int w, int h, int x = 2, int y = 3, int ow = 10, int oh = 12)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var png = PngBuilder.Create(w, h, true);
        if (x + ow < w || y + oh < h) png.SetPixel(new Pixel(255, 255, 255, 5, false), w - 1, h - 1);
        for (int i = x; i < x + ow; i++)
            for (int j = y; j < y + oh; j++)
                png.SetPixel(new Pixel(200, 40, 40, 255, false), i, j);
        File.WriteAllBytes(path, png.Save());
    }
}
