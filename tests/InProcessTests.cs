/*
 * In-process xUnit tests that load the plug-in once through the BepInEx chainloader and drive the
 * engine one 1/60 s frame at a time. All tests share one PluginFixture and run one after another,
 * because they change singletons: PlayerManager's players, the Photon flags, the announce setting
 * and CardChoice's pool. Each test starts with no players. Hook runs a game-mode hook as a
 * coroutine and steps frames until it ends, and Printed captures console output so on-screen
 * banners can be checked. Tests that change shared flags put them back in finally blocks.
 */
using System.Collections;
using BepInEx.Bootstrap;
using Photon.Pun;
using RepentanceCards;
using RepentanceCards.Cards;
using RepentanceCards.Core;
using UnboundLib.GameModes;
using UnityEngine;

/// <summary>
/// The plug-in loaded once in this process, in a game folder with Isaac beside it (one item sprite),
/// started with no vanilla cards in the pool.
/// </summary>
public class PluginFixture
{
    public PluginFixture()
    {
        var root = Host.TempDir();
        // Writes one item sprite under the Isaac folder, then makes ROUNDS, a sibling of that
        // folder, the working directory, so the Isaac folder sits beside the game.
        Host.Png(Path.Combine(root, Host.Isaac, "resources", "gfx", "items", "collectibles", "collectibles_051_pentagram.png"), 64, 64);
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(root, "ROUNDS")).FullName);
        Chainloader.LoadPlugins(typeof(RepentancePlugin).Assembly);
        Engine.Step(1 / 60f);
    }
}

/// <summary>
/// Parallel runs are off because every test changes the same process-wide state.
/// </summary>
[CollectionDefinition("plugin", DisableParallelization = true)]
public class PluginCollection : ICollectionFixture<PluginFixture> { }

/// <summary>A character with every item but the first as starting items and two random items.</summary>
public class AllItemsCharacter : CharacterCard
{
    public override string Title => "All Items";
    public override string Quote => "";
    public override CardThemeColor.CardThemeColorType Theme => default;
    public override string Portrait => "none";
    public override string SkinSheet => null;
    /// <summary>
    /// Owning every item but one leaves a single item to roll, so two random rolls can add it once
    /// and must add nothing more.
    /// </summary>
    public override string[] StartingItems => CardRegistry.Items.Skip(1).Select(c => c.cardName).ToArray();
    public override int RandomItems => 2;
    public override CardInfoStat[] StatLines => new CardInfoStat[0];
}

/// <summary>Rules the host can't reach: network authority, config changed mid-game, maxHealth 0, late vanilla cards.</summary>
[Collection("plugin")]
public class InProcessTests
{
    public InProcessTests(PluginFixture _)
    {
        // Unity's Destroy is deferred, so the list is also cleared and one frame is stepped to
        // finish the destruction.
        foreach (var p in PlayerManager.instance.players) UnityEngine.Object.Destroy(p.gameObject);
        PlayerManager.instance.players.Clear();
        Frames(1);
    }

    private static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Step(1 / 60f);
    }

    private static void Hook(string name)
    {
        bool done = false;
        RepentancePlugin.Instance.StartCoroutine(Then(GameModeManager.TriggerHook(name), () => done = true));
        // Gives up after 600 frames (10 s of game time), so a hook that never finishes cannot hang
        // the test.
        for (int i = 0; !done && i < 600; i++) Frames(1);
    }

    private static IEnumerator Then(IEnumerator routine, Action after)
    {
        yield return routine;
        after();
    }

    private static string Printed(Action action)
    {
        var old = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        // The finally block restores the console even when the action throws.
        try { action(); } finally { Console.SetOut(old); }
        return text.ToString();
    }

    private static Player NewPlayer(params string[] cards)
    {
        var p = PlayerManager.instance.AddPlayer(Vector3.zero);
        foreach (var c in cards) ModdingUtils.Utils.Cards.instance.AddCardToPlayer(p, CardRegistry.Get(c));
        // Steps one frame so the components that the cards attach can run before the test reads
        // them.
        Frames(1);
        return p;
    }

    private static string[] Cards(Player p) => p.data.currentCards.Select(c => c.cardName).ToArray();

    /// <summary>A vanilla card as the game has it: a gun whose objectsToSpawn holds one effect named after the card.</summary>
    private static ObjectsToSpawn AddVanillaCard(string name)
    {
        var go = new GameObject(name);
        // The card object stays inactive, like a prefab, so it never runs in the scene.
        go.SetActive(false);
        var info = go.AddComponent<CardInfo>();
        info.cardName = name;
        // Starts at 3 stacks so a test can see that a borrowed copy resets them.
        var effect = new ObjectsToSpawn { effect = new GameObject(name), stacks = 3 };
        go.AddComponent<Gun>().objectsToSpawn = new[] { effect };
        CardChoice.instance.cards.Add(info);
        return effect;
    }

    [Fact]
    public void BorrowsMadeBeforeTheVanillaCardsAreRetriedAllOrNothingAtGameStart()
    {
        var ipecac = CardRegistry.Get("Ipecac").GetComponent<Gun>();
        var sacredHeart = CardRegistry.Get("Sacred Heart").GetComponent<Gun>();
        Assert.Empty(ipecac.objectsToSpawn);

        AddVanillaCard("Explosive Bullet");
        Hook("GameStart");
        // Explosive Bullet alone is not enough: Ipecac borrows only when every card it needs is
        // present.
        Assert.Empty(ipecac.objectsToSpawn);

        AddVanillaCard("Poison");
        var homing = AddVanillaCard("Homing");
        Hook("GameStart");
        // The second GameStart checks that a retry does not add the same borrowed effects again.
        Hook("GameStart");
        Assert.Equal(new[] { "Explosive Bullet", "Poison" }, ipecac.objectsToSpawn.Select(o => o.effect.name));
        var borrowed = Assert.Single(sacredHeart.objectsToSpawn);
        // The borrow copies the entry but shares its effect object, and the copy starts at zero
        // stacks.
        Assert.NotSame(homing, borrowed);
        Assert.Same(homing.effect, borrowed.effect);
        Assert.Equal(0, borrowed.stacks);
    }

    [Fact]
    public void OnlyTheAuthorityGrantsTransformationsWhileEveryClientShowsTheBannerOnce()
    {
        var p = NewPlayer("The Halo", "Rosary", "Holy Grail");
        p.data.isPlaying = true;
        try
        {
            PhotonNetwork.OfflineMode = false;
            // Acts as an online client that is not the master client.
            PhotonNetwork.IsMasterClient = false;
            float start = Time.time;
            Hook("PickEnd");
            // Without authority, PickEnd grants nothing, so it does not pause.
            Assert.True(Time.time - start < 0.1f);
            Assert.Contains("[screen] SERAPHIM!", Printed(() => Hook("BattleStart")));

            Hook("PickEnd");
            RepentancePlugin.AnnounceTransformations.Value = false;
            // With the banner already shown once, hiding it through the setting and turning the
            // setting back on must not show it again.
            var shown = Printed(() => Hook("BattleStart"));
            RepentancePlugin.AnnounceTransformations.Value = true;
            shown += Printed(() => Hook("BattleStart"));
            Assert.DoesNotContain("[screen]", shown);
            Assert.DoesNotContain("Seraphim", Cards(p));

            PhotonNetwork.IsMasterClient = true;
            start = Time.time;
            Hook("PickEnd");
            Assert.Contains("Seraphim", Cards(p));
            // The master client grants Seraphim and then holds the pick end for about 0.75 s.
            Assert.InRange(Time.time - start, 0.75f, 0.8f); // the pick end waits after a transformation
        }
        finally
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.IsMasterClient = true;
            RepentancePlugin.AnnounceTransformations.Value = true;
        }
    }

    [Fact]
    public void StartingItemsComeFromTheMasterClientOnlyAndRollsNeverRepeatOne()
    {
        CardInfo allItems = null;
        UnboundLib.Cards.CustomCard.BuildCard<AllItemsCharacter>(c => allItems = c);
        try
        {
            PhotonNetwork.OfflineMode = false;
            PhotonNetwork.IsMasterClient = false;
            var client = NewPlayer("Magdalene");
            Frames(30);
            // A non-master client does not add Magdalene's starting items, even after 30 frames.
            Assert.Equal(new[] { "Magdalene" }, Cards(client));

            PhotonNetwork.IsMasterClient = true;
            var master = NewPlayer();
            ModdingUtils.Utils.Cards.instance.AddCardToPlayer(master, allItems);
            Frames(30);
            // Skip(1) drops the character card itself. The rest must be every item exactly once.
            Assert.Equal(CardRegistry.Items.Select(c => c.cardName).OrderBy(t => t), Cards(master).Skip(1).OrderBy(t => t));
        }
        finally
        {
            PhotonNetwork.OfflineMode = true;
            // Takes the built card out of the pool so later tests do not see it.
            CardChoice.instance.cards.Remove(allItems);
        }
    }

    [Fact]
    public void AdrenalineAddsNothingWhenMaxHealthIsZero()
    {
        var p = NewPlayer("Adrenaline", "Whore of Babylon");
        p.data.maxHealth = 0f;
        p.data.health = 0f;

        // With health and max health both zero, Adrenaline must leave the multiplier at exactly 1.
        Assert.Equal(1f, p.GetComponent<IsaacPlayerState>().DamageMultiplier());
    }

    [Fact]
    public void ArtFallsBackFromTheIsaacSpriteToTheCardsIconToGeneric()
    {
        // Id 51 matches the pentagram sprite that the fixture wrote.
        var isaac = ArtManager.GetSprite(51, "devil");
        var devil = ArtManager.GetSprite(999, "devil");
        var generic = ArtManager.GetSprite(0, "generic");

        Assert.Equal((12f, 14f), (isaac.rect.width, isaac.rect.height));
        Assert.Equal((32f, 32f), (devil.rect.width, devil.rect.height));
        Assert.NotSame(devil, generic);
        // An unknown icon name gives back the very same generic sprite instance.
        Assert.Same(generic, ArtManager.GetSprite(999, "no such icon"));
    }
}
