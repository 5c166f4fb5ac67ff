/*
 * Each test runs a script of host commands through Run, optionally with config text and a game
 * folder, and asserts on the returned log. Of takes the part of the log for a command and its
 * occurrence. Offered, Shown and Shots take card offers, card faces and shot damages from that
 * text. Tests that need Isaac art build throwaway folders with TempDir and write sprites with Png.
 * Timing rules are checked by splitting waits on either side of a threshold. Damage figures are
 * multiples of the plain 55-damage shot seen in RuleTests.
 */
using System.Formats.Tar;
using System.Text.RegularExpressions;
using static Host;

/// <summary>One test a job of shared/jobs.md, played in the example host.</summary>
public class JobTests
{
    /// <summary>
    /// Compared as an ordered sequence, so the order of this list must match the order in which the
    /// character cards are offered.
    /// </summary>
    private static readonly string[] Characters =
        { "Isaac", "Magdalene", "Cain", "Judas", "???", "Eve", "Samson", "Azazel", "Lazarus", "Eden", "The Lost", "Lilith", "Keeper" };

    /// <summary>
    /// The vanilla-card report must appear only once 3.1 s have passed (2.9 + 0.2), not at 2.9 s.
    /// The config must list exactly these keys, sorted ordinally, and a GameStart offer must
    /// contain only the characters.
    /// </summary>
    [Fact]
    public void Job01_LoadWritesConfigPatchesBuildsCardsAndReportsVanillaCards()
    {
        var game = TempDir();
        var output = Run("players 1\nwait 2.9\nwait 0.2\nhook GameStart\noffer 0", game: game);

        var cfg = File.ReadAllText(Path.Combine(game, "BepInEx", "config", "com.repentancecards.rounds.isaac.cfg"));
        // The regex takes each key name at the start of a line before " =", so section headers and
        // comments in the config are ignored.
        Assert.Equal(new[] { "AnnounceTransformations", "ArtOffsetY", "ArtSize", "AutoExtractIsaacSprites", "CharacterSelect",
                             "IsaacInstallPath", "ShowCharacterHeads", "TestKeys", "UseIsaacSprites" },
            Regex.Matches(cfg, @"^(\w+) =", RegexOptions.Multiline).Select(m => m.Groups[1].Value).OrderBy(k => k, StringComparer.Ordinal));
        Assert.Contains("[host] Harmony patches: HealthHandler.TakeDamage; cards built: 68", output);
        Assert.Contains("Loaded 35 bundled icons.", output);
        Assert.DoesNotContain("Vanilla cards seen", Of(output, "wait 2.9"));
        var report = Of(output, "wait 0.2");
        Assert.Contains("Vanilla cards seen (4): Cold Bullets, Explosive Bullet, Homing, Poison", report);
        Assert.Equal(4, Regex.Matches(report, "Vanilla effect '\\w+': found").Count);
        Assert.Equal(Characters, Offered(output));
    }

    /// <summary>
    /// Shown lists the face's lines in order: title with rarity, theme and initials, then quote,
    /// notes, stat lines and the art layout. The default art box is 192 = 0.64 × 300 of the 400x300
    /// card.
    /// </summary>
    [Fact]
    public void Job02_CardFacesShowTextStatsRarityThemeInitialsAndArt()
    {
        var output = Run("card Pentagram\ncard Magdalene");

        Assert.Equal(new[]
        {
            "card Pentagram | Uncommon | EvilPurple | ISAAC", "  \"DMG up\"", "  <size=75%>Devil item</size>",
            "  + Damage: +40%", "  - Health: -20%", "  art: sprite 32x32 of 32x32, 0 opaque; laid out 192x192 at (0.00, 0.00) in 400x300"
        }, Shown(Of(output, "card Pentagram")));
        Assert.Equal(new[]
        {
            "card Magdalene | Common | MagicPink | ISAAC", "  <b>CHARACTER</b>", "  \"Extra health, less speed\"",
            "  <size=75%>Starts with: Yum Heart</size>", "  + Health: +50%", "  - Move speed: -15%",
            "  art: sprite 32x32 of 32x32, 0 opaque; laid out 192x192 at (0.00, 0.00) in 400x300"
        }, Shown(Of(output, "card Magdalene")));
    }

    /// <summary>
    /// Sacred Heart's template gives 115 health, twice the gun damage, 1.35 attack speed and 0.8
    /// projectile speed. The trailing space stops "0.8" from also matching a longer number.
    /// </summary>
    [Fact]
    public void Job03_PickingAnItemAppliesItsTemplate()
    {
        var state = Of(Run("players 1\npick 0 Sacred Heart\nstate 0"), "state 0");

        Assert.Contains("health 115/115", state);
        Assert.Contains("gun damage 2 attackSpeed 1.35 projectileSpeed 0.8 ", state);
    }

    /// <summary>
    /// Effects accumulate across picks: the second shot keeps Ipecac's two borrowed effects and
    /// adds Homing from Spoon Bender, in pick order.
    /// </summary>
    [Fact]
    public void Job04_BorrowedVanillaEffectsRideOnTheShots()
    {
        var output = Run("players 1\npick 0 Ipecac\nshoot 0\npick 0 Spoon Bender\nshoot 0");

        Assert.Contains("effects [Explosive Bullet, Poison]", Of(output, "shoot 0"));
        Assert.Contains("effects [Explosive Bullet, Poison, Homing]", Of(output, "shoot 0", 2));
    }

    /// <summary>
    /// Character cards are offered at GameStart, and to player 1 again after player 0 picks,
    /// because player 1 has not picked yet. They stop after a player's pick, after BattleStart and
    /// after PickEnd, and return at a new GameStart. With CharacterSelect off, even the first offer
    /// is normal cards.
    /// </summary>
    [Fact]
    public void Job05_CharacterSelectOffersCharactersOnlyAtTheFirstPick()
    {
        var on = Run("players 2\nhook GameStart\noffer 0\noffer 1\npick 0 Cain\noffer 0\noffer 1\nhook BattleStart\noffer 1\n" +
                     "hook GameStart\noffer 1\nhook PickEnd\noffer 1");
        var off = Run("players 1\nhook GameStart\noffer 0", "[Gameplay]\nCharacterSelect = false");

        // Pairs are (player, occurrence of that player's offer command).
        foreach (var (player, n) in new[] { (0, 1), (1, 1), (1, 2), (1, 4) })
            Assert.Equal(Characters, Offered(on, player, n));
        foreach (var offer in new[] { Offered(on, 0, 2), Offered(on, 1, 3), Offered(on, 1, 5), Offered(off) })
        {
            Assert.Contains("Pentagram", offer);
            Assert.Empty(offer.Intersect(Characters));
        }
    }

    /// <summary>
    /// The starting item must not arrive within 0.3 s of the pick, and must arrive by 0.4 s. Yum
    /// Heart then shows as 35 block healing.
    /// </summary>
    [Fact]
    public void Job06_StartingItemsArriveFourTenthsOfASecondAfterThePick()
    {
        var output = Run("players 1\nhook GameStart\npick 0 Magdalene\nwait 0.3\nwait 0.1\nstate 0");

        Assert.DoesNotContain("gets Yum Heart", Of(output, "pick 0 Magdalene") + Of(output, "wait 0.3"));
        Assert.Contains("[card] player 0 gets Yum Heart", Of(output, "wait 0.1"));
        Assert.Contains("block healing 35", Of(output, "state 0"));
    }

    /// <summary>
    /// Each unchanged value is the text an unrolled stat would print: full health of 100 or a stat
    /// of exactly 1. None may remain after Eden or Experimental Treatment.
    /// </summary>
    [Fact]
    public void Job07_EdenAndExperimentalTreatmentRollStats()
    {
        var output = Run("players 2\nhook GameStart\npick 0 Eden\nstate 0\nhook PickEnd\npick 1 Experimental Treatment\nstate 1");

        foreach (var state in new[] { Of(output, "state 0"), Of(output, "state 1") })
            foreach (var unchanged in new[] { "/100\n", "gun damage 1 ", "attackSpeed 1 ", "projectileSpeed 1 ", "movementSpeed 1 " })
                Assert.DoesNotContain(unchanged, state);
    }

    /// <summary>
    /// The transformation and its log line come at PickEnd, but the screen banner waits for the
    /// next BattleStart.
    /// </summary>
    [Fact]
    public void Job08_ThreeDistinctSetItemsAwardTheTransformationAndItsBanner()
    {
        var output = Run("players 1\npick 0 The Halo\npick 0 Rosary\npick 0 Holy Grail\nhook PickEnd\nhook BattleStart");

        Assert.Contains("[card] player 0 gets Seraphim", Of(output, "hook PickEnd"));
        Assert.Contains("Player 0 transformed: Seraphim", Of(output, "hook PickEnd"));
        Assert.DoesNotContain("[screen]", Of(output, "hook PickEnd"));
        Assert.Contains("[screen] SERAPHIM!", Of(output, "hook BattleStart"));
    }

    /// <summary>
    /// Against 55: Bloody Lust after one hit is 55 × 1.15 = 63.25. Whore of Babylon at 40 health is
    /// 55 × 1.5 = 82.5. Adrenaline at 25 health is 55 × 1.75 = 96.25. Book of Belial right after a
    /// block is 55 × 1.6 = 88.
    /// </summary>
    [Fact]
    public void Job09_DamageBonusesRaiseTheShots()
    {
        var output = Run("players 4\npick 0 Bloody Lust\npick 1 Whore of Babylon\npick 2 Adrenaline\npick 3 The Book of Belial\n" +
                         "wait 0.1\nhook BattleStart\nhit 1 0 10\nshoot 0\nhp 1 40\nshoot 1\nhp 2 25\nshoot 2\nblock 3\nshoot 3");

        Assert.Equal(new[] { 63.25f }, Shots(output, 0));
        Assert.Equal(new[] { 82.5f }, Shots(output, 1));
        Assert.Equal(new[] { 96.25f }, Shots(output, 2));
        Assert.Equal(new[] { 88f }, Shots(output, 3));
    }

    /// <summary>
    /// The mantle is ready 0.05 s into the battle. It absorbs the first 30-damage hit whole, lets
    /// the second through (100 − 30 = 70), and its bubble is gone afterwards.
    /// </summary>
    [Fact]
    public void Job10_HolyMantleAbsorbsOneWholeHitAndShowsItsBubble()
    {
        var output = Run("players 2\npick 0 Holy Mantle\nhook BattleStart\nwait 0.05\nstate 0\nhit 1 0 30\nhit 1 0 30\nwait 0.5\nstate 0");

        Assert.Contains("isaac: mantle 1 ", Of(output, "state 0"));
        Assert.Contains("mantle bubble shown", Of(output, "state 0"));
        Assert.Contains("[damage] player 0: hit absorbed", Of(output, "hit 1 0 30"));
        Assert.Contains("[damage] player 0 took 30 from player 1, health 70/100", Of(output, "hit 1 0 30", 2));
        Assert.Contains("mantle bubble none", Of(output, "state 0", 2));
    }

    /// <summary>
    /// One copy fires 10 tears at half damage (55 / 2 = 27.5) on a block. A second copy raises the
    /// ring to 14 tears.
    /// </summary>
    [Fact]
    public void Job11_TammysHeadFiresARingOfHalfDamageTearsOnBlock()
    {
        var output = Run("players 1\npick 0 Tammy's Head\nwait 0.1\nblock 0\npick 0 Tammy's Head\nblock 0");

        Assert.Equal(Enumerable.Repeat(27.5f, 10), Shots(Of(output, "block 0"), 0, true));
        Assert.Equal(14, Shots(Of(output, "block 0", 2), 0, true).Length);
    }

    /// <summary>
    /// A block releases 3 homing flies at 19.25 = 55 × 0.35. With the Guppy transformation, hits
    /// spawn flies: one at the first hit, none 0.3 s later, one 0.4 s after the first.
    /// </summary>
    [Fact]
    public void Job12_GuppysHeadReleasesFliesAndTheGuppyTransformationOneFlyPerHit()
    {
        var output = Run("players 2\npick 0 Guppy's Head\nwait 0.1\nblock 0\npick 0 Guppy's Paw\npick 0 Guppy's Tail\nhook PickEnd\n" +
                         "hit 0 1 10\nwait 0.3\nhit 0 1 10\nwait 0.1\nhit 0 1 10");

        var flies = Regex.Matches(Of(output, "block 0"), @"\[shot\] player 0 \(simulated\) damage 19.25 .* effects \[Homing\]");
        Assert.Equal(3, flies.Count);
        Assert.Contains("gets Guppy\n", output);
        Assert.Equal(new[] { 1, 0, 1 }, new[] { 1, 2, 3 }.Select(n => Shots(Of(output, "hit 0 1 10", n), 0, true).Length));
    }

    /// <summary>
    /// Player 1 is killed with 500 damage, so the only live target is player 2, 12 units up.
    /// Nothing fires by 1.4 s; one 16.5-damage shot (55 × 0.3) comes by 1.6 s. Once player 2 is
    /// moved 50 units away, two more seconds bring no shot.
    /// </summary>
    [Fact]
    public void Job13_BrotherBobbyShootsTheNearestLivingEnemyInRange()
    {
        var output = Run("players 3\npick 0 Brother Bobby\nmove 2 0 12\nhit 2 1 500\nhook BattleStart\nwait 1.4\nwait 0.2\nstate 0\n" +
                         "move 2 50 0\nwait 2");

        Assert.Empty(Shots(Of(output, "wait 1.4"), 0, true));
        var shot = Assert.Single(Regex.Matches(Of(output, "wait 0.2"), @"\[shot\] player 0 \(simulated\) damage 16.5 from \S+ \S+ toward \(([-\d.]+), ([-\d.]+)\)"));
        // Group 2 is the y part of the shot's direction.
        Assert.True(float.Parse(shot.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture) > 0.9f, shot.Value); // up, to player 2; player 1 is dead
        Assert.Contains("familiar at (-1.30, ", Of(output, "state 0"));
        Assert.Empty(Shots(Of(output, "wait 2"), 0, true));
    }

    /// <summary>
    /// Player 1 stands one unit to the side and takes 5 aura damage. The shooter and the farther
    /// player 2 take none.
    /// </summary>
    [Fact]
    public void Job14_GodheadAuraHurtsEnemiesNearTheShotButNotTheShooter()
    {
        var output = Run("players 3\npick 0 Godhead\nwait 0.1\nhook BattleStart\nmove 1 1 0\nshoot 0\nwait 0.1");

        Assert.Contains("GodheadAura]", Of(output, "shoot 0"));
        Assert.Contains("[damage] player 1 took 5 from player 0", output);
        Assert.DoesNotContain("[damage] player 0 took", output);
        Assert.DoesNotContain("[damage] player 2 took", output);
    }

    /// <summary>
    /// Going by the Png arguments here, trimmed art is the opaque box plus one pixel on each side:
    /// 20x30 opaque gives 22x32 and 600 opaque pixels, and 6x6 gives 8x8 and 36. A 16x16 sprite
    /// that is fully opaque stays 16x16.
    /// </summary>
    [Fact]
    public void Job15_IsaacSpritesAreUsedTrimmedFromTheConfiguredOrTheSteamFolder()
    {
        var configured = TempDir("Isaac");
        var gfx = Path.Combine(configured, "resources", "gfx");
        Png(Path.Combine(gfx, "items", "collectibles", "collectibles_051_pentagram.png"), 64, 64);
        Png(Path.Combine(gfx, "items", "trinkets", "trinket_010_wiggleworm.png"), 16, 16, 0, 0, 16, 16);
        Png(Path.Combine(gfx, "ui", "stage", "playerportrait_magdalene.png"), 40, 40, 5, 5, 20, 30);
        var beside = TempDir("common");
        Png(Path.Combine(beside, Isaac, "resources", "gfx", "items", "collectibles", "collectibles_051_x.png"), 32, 32, 4, 4, 6, 6);

        var output = Run("card Pentagram\ncard Wiggle Worm\ncard Magdalene", $"[Art]\nIsaacInstallPath = {configured}");
        // No install path is configured here, so the Isaac folder must be found as a sibling of
        // the game folder under "common".
        var found = Run("card Pentagram", game: Directory.CreateDirectory(Path.Combine(beside, "ROUNDS")).FullName);

        Assert.Contains("art: sprite 12x14 of 64x64, 120 opaque", Of(output, "card Pentagram"));
        Assert.Contains("art: sprite 16x16 of 16x16, 256 opaque", Of(output, "card Wiggle Worm"));
        Assert.Contains("art: sprite 22x32 of 40x40, 600 opaque", Of(output, "card Magdalene"));
        Assert.Contains("art: sprite 8x8 of 32x32, 36 opaque", Of(found, "card Pentagram"));
    }

    /// <summary>
    /// Costume sheets are read from the configured install. Magdalene's 64x64 sheet yields a 32x32
    /// head that turns left once the aim's x goes negative.
    /// </summary>
    [Fact]
    public void Job16_CharacterHeadIsDrawnAndFacesTheAim()
    {
        var isaac = TempDir(Isaac);
        var costumes = Path.Combine(isaac, "resources", "gfx", "characters", "costumes");
        Png(Path.Combine(costumes, "character_002_magdalene.png"), 64, 64);
        Png(Path.Combine(costumes, "character_002_maggiesbeautifulgoldenlocks.png"), 64, 64);
        Png(Path.Combine(costumes, "character_003_cain.png"), 16, 16);

        var output = Run("players 2\nhook GameStart\npick 0 Magdalene\npick 1 Cain\nwait 0.1\nstate 0\nstate 1\naim 0 -1 0.2\nwait 0.1\nstate 0",
            $"[Art]\nIsaacInstallPath = {isaac}");

        Assert.Contains("head 32x32 facing right", Of(output, "state 0"));
        Assert.Contains("head none", Of(output, "state 1")); // a sheet under 32x32 has no head
        Assert.Contains("head 32x32 facing left", Of(output, "state 0", 2));
    }

    /// <summary>
    /// The extractor is copied from the test output folder into the fake install, and the packed
    /// resources are a tar archive. The run must unpack the three item sprites and keep only the
    /// base pentagram collectible, not the _red variant. It must also remove its staging and output
    /// folders and refresh the card's art afterwards.
    /// </summary>
    [Fact]
    public void Job17_PackedSpritesAreExtractedInTheBackgroundAndTheArtRefreshed()
    {
        var root = TempDir();
        var isaac = Path.Combine(root, Isaac);
        var tool = Path.Combine(isaac, "tools", "ResourceExtractor", "ResourceExtractor.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(tool)!);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ResourceExtractor.exe"), tool);
        // Gives the copied file execute permission so it can be started as a process on Unix
        // systems.
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var gfx = Path.Combine(root, "pack", "resources", "gfx");
        Png(Path.Combine(gfx, "items", "collectibles", "collectibles_051_pentagram.png"), 64, 64);
        Png(Path.Combine(gfx, "items", "collectibles", "collectibles_051_pentagram_red.png"), 64, 64);
        Png(Path.Combine(gfx, "ui", "stage", "playerportrait_isaac.png"), 40, 40);
        Png(Path.Combine(gfx, "characters", "costumes", "character_001_isaac.png"), 64, 64);
        Directory.CreateDirectory(Path.Combine(isaac, "resources", "packed"));
        TarFile.CreateFromDirectory(Path.Combine(root, "pack"), Path.Combine(isaac, "resources", "packed", "graphics.a"), false);

        // The card command follows the @until line, so its art must already come from the
        // extracted sprite.
        var output = Run("@until Isaac ResourceExtractor finished\ncard Pentagram", game: Directory.CreateDirectory(Path.Combine(root, "ROUNDS")).FullName);

        Assert.Contains("Isaac ResourceExtractor finished: unpacked 3 item sprites", output);
        var collectibles = Path.Combine(isaac, "extracted_resources", "resources", "gfx", "items", "collectibles");
        Assert.Equal(new[] { "collectibles_051_pentagram.png" }, Directory.GetFiles(collectibles).Select(Path.GetFileName));
        Assert.False(Directory.Exists(Path.Combine(isaac, "extracted_resources", "_rc_staging")));
        Assert.False(Directory.Exists(Path.Combine(isaac, "extracted_resources", "_rc_output")));
        Assert.Contains("art: sprite 12x14 of 64x64", Of(output, "card Pentagram"));
    }

    /// <summary>
    /// Size and offset scale with the 300-pixel card height: 0.5 × 300 = 150 for the box and −0.1 ×
    /// 300 = −30 for y.
    /// </summary>
    [Fact]
    public void Job18_ArtSizeAndOffsetPlaceTheArt()
    {
        var output = Run("card Holy Mantle", "[Art]\nArtSize = 0.5\nArtOffsetY = -0.1");

        Assert.Contains("laid out 150x150 at (0.00, -30.00) in 400x300", output);
    }

    /// <summary>
    /// With TestKeys on, F5–F11 grant cards, fire a shot, block the next hit and print debug lines,
    /// and F11 reports the default ArtSize 0.64. With it off, the keys do nothing and the hit lands
    /// in full.
    /// </summary>
    [Fact]
    public void Job19_DebugKeysActOnlyWithTestKeysOn()
    {
        const string script = "players 2\nkey F5\nkey F6\nkey F7\nkey F8\nhit 1 0 10\nkey F9\nkey F10\nkey F11";
        var on = Run(script, "[Debug]\nTestKeys = true");
        var off = Run(script);

        Assert.Contains("[card] player 0 gets Isaac", Of(on, "key F5"));
        Assert.Contains("[card] player 0 gets 1up!", Of(on, "key F6"));
        Assert.Single(Shots(Of(on, "key F7"), 0));
        Assert.Contains("[damage] player 0: hit blocked", Of(on, "hit 1 0 10"));
        Assert.Contains("[debug] cards: Isaac, 1up!", Of(on, "key F9"));
        Assert.Contains("[debug] battle-start refresh, transformation awarded: False", Of(on, "key F10"));
        Assert.Contains("[debug] config reloaded: ArtSize=0.64 ArtOffsetY=0", Of(on, "key F11"));
        Assert.DoesNotContain("[debug]", off);
        Assert.DoesNotContain("[card]", off);
        Assert.DoesNotContain("[shot]", off);
        Assert.Contains("[damage] player 0 took 10", off);
    }
}
