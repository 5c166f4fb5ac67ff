/*
 * Checks the edge cases behind the job tests by running host scripts and reading the log. These
 * cover stack caps, thresholds, resets on PointEnd and BattleStart, counting distinct
 * transformation items, Holy Mantle charges, and finding the Isaac install through the library
 * folders file with its preferred sprite folders. Times repeats a command to build long hit
 * sequences.
 */
using static Host;

/// <summary>The rules and branches the jobs rest on, played in the example host.</summary>
public class RuleTests
{
    /// <summary>
    /// Repeats a command n times, each followed by a newline, ready to join into a script.
    /// </summary>
    private static string Times(int n, string command) => string.Concat(Enumerable.Repeat(command + "\n", n));

    /// <summary>
    /// Player 0 shots: 55 after self-damage; 7 hits cap at 6 stacks, giving 55 × 1.9 = 104.5; 55
    /// after PointEnd. With a second copy, 13 hits cap at 12 stacks, giving 55 × 2.8 = 154. Player
    /// 1 gets 82.5 at 42.5 of 85 health. Player 3 gets 88 within 3 s of a block.
    /// </summary>
    [Fact]
    public void DamageBonusesCapStacksSkipSelfDamageAndReset()
    {
        var output = Run("players 4\npick 0 Bloody Lust\npick 1 Whore of Babylon\npick 3 The Book of Belial\nwait 0.1\nhook BattleStart\n" +
            // Bloody Lust: self-damage adds no stack; 6 stacks a copy at most; point end and battle start clear them
            "hit 0 0 5\nshoot 0\n" + Times(7, "hit 1 0 1") + "shoot 0\nhook PointEnd\nshoot 0\n" +
            "pick 0 Bloody Lust\n" + Times(13, "hit 1 0 1") + "shoot 0\nhook BattleStart\nshoot 0\n" +
            // Whore of Babylon (max health 85): at half health, not just above
            "hp 1 42.5\nshoot 1\nhp 1 43\nshoot 1\n" +
            // Book of Belial: 3 s after a block; point end ends it
            "block 3\nwait 2.9\nshoot 3\nwait 0.2\nshoot 3\nblock 3\nhook PointEnd\nshoot 3");

        Assert.Equal(new[] { 55f, 104.5f, 55f, 154f, 55f }, Shots(output, 0));
        Assert.Equal(new[] { 82.5f, 55f }, Shots(output, 1));
        Assert.Equal(new[] { 88f, 55f, 55f }, Shots(output, 3));
    }

    /// <summary>
    /// The Halo twice plus Rosary counts as two distinct items, so nothing is awarded until Holy
    /// Grail makes three. The award and banner then happen once and are not repeated by later
    /// PickEnd or BattleStart hooks.
    /// </summary>
    [Fact]
    public void TransformationsCountDistinctItemsAndAwardOnce()
    {
        var output = Run("players 1\npick 0 The Halo\npick 0 The Halo\npick 0 Rosary\nhook PickEnd\npick 0 Holy Grail\nhook PickEnd\nhook PickEnd\n" +
                         "hook BattleStart\nhook BattleStart");

        Assert.DoesNotContain("Seraphim", Of(output, "hook PickEnd"));
        Assert.Contains("gets Seraphim", Of(output, "hook PickEnd", 2));
        Assert.DoesNotContain("Seraphim", Of(output, "hook PickEnd", 3));
        Assert.Contains("[screen] SERAPHIM!", Of(output, "hook BattleStart"));
        Assert.DoesNotContain("[screen]", Of(output, "hook BattleStart", 2));
    }

    [Fact]
    public void HolyMantleHasAChargeACopyAndIgnoresTinyHitsAndIdlePlayers()
    {
        var output = Run("players 2\npick 0 Holy Mantle\npick 0 Holy Mantle\nwait 0.1\nhook BattleStart\n" +
                         "hit 1 0 0.4\n" + Times(3, "hit 1 0 30") + "hook BattleStart\nhook PointEnd\nhit 1 0 20");

        Assert.Contains("player 0 took 0.4 from player 1", Of(output, "hit 1 0 0.4"));  // tiny damage passes
        Assert.Contains("hit absorbed", Of(output, "hit 1 0 30", 1));
        Assert.Contains("hit absorbed", Of(output, "hit 1 0 30", 2));                   // one charge a copy
        Assert.Contains("player 0 took 30", Of(output, "hit 1 0 30", 3));
        Assert.Contains("player 0 took 20", Of(output, "hit 1 0 20"));                  // not playing
    }

    /// <summary>
    /// The library file in the game's library lists both libraries, and the install sits in the
    /// second. The 8x8 extracted pentagram is chosen over the 64x64 one in resources, and Brother
    /// Bobby is read from the resources-dlc3 folder.
    /// </summary>
    [Fact]
    public void IsaacIsFoundThroughSteamLibrariesAndPrefersExtractedSprites()
    {
        var root = TempDir();
        var steamapps = Path.Combine(root, "lib1", "steamapps");
        var game = Directory.CreateDirectory(Path.Combine(steamapps, "common", "ROUNDS")).FullName;
        var isaac = Path.Combine(root, "lib2", "steamapps", "common", Isaac);
        File.WriteAllText(Path.Combine(steamapps, "libraryfolders.vdf"),
            $"\"libraryfolders\"\n{{\n\t\"0\"\n\t{{\n\t\t\"path\"\t\t\"{root}/lib1\"\n\t}}\n\t\"1\"\n\t{{\n\t\t\"path\"\t\t\"{root}/lib2\"\n\t}}\n}}\n");
        Png(Path.Combine(isaac, "resources", "gfx", "items", "collectibles", "collectibles_051_pentagram.png"), 64, 64);
        Png(Path.Combine(isaac, "extracted_resources", "resources", "gfx", "items", "collectibles", "collectibles_051_pentagram.png"), 32, 32, 4, 4, 6, 6);
        Png(Path.Combine(isaac, "resources-dlc3", "gfx", "items", "collectibles", "collectibles_008_brotherbobby.png"), 32, 32, 5, 5, 20, 20);

        var output = Run("card Pentagram\ncard Brother Bobby", game: game);

        Assert.Contains("Found The Binding of Isaac at: " + isaac, output);
        Assert.Contains("art: sprite 8x8 of 32x32", Of(output, "card Pentagram"));
        Assert.Contains("art: sprite 22x22 of 32x32", Of(output, "card Brother Bobby"));
    }
}
