// The example host: does for the plug-in what BepInEx and the game do, on the stand-ins in stubs/, and plays
// the commands of a script file or of standard input (the command table is in the README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using ModdingUtils.Utils;
using Photon.Pun;
using RepentanceCards;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty component whose only job is to own the coroutines RunHook starts; Main puts one on a
/// "Host" object before any command is read.
/// </summary>
public class HostRunner : MonoBehaviour
{
}

/// <summary>
/// Reads one command per line, drops '#' comments and runs each through Run; a BadCommand prints
/// its message and the next line goes on, while any other exception ends the program.
/// </summary>
public static class Program
{
    /// <summary>
    /// One simulated frame in seconds; every Engine.Step call, the wait command and the hook time
    /// limit count in these steps.
    /// </summary>
    private const float Frame = 1f / 60f;
    /// <summary>
    /// Plain game cards put into the card pool at start, each holding one spawned effect with the
    /// card's own name.
    /// </summary>
    private static readonly string[] VanillaCards = { "Homing", "Poison", "Explosive Bullet", "Cold Bullets" };
    /// <summary>
    /// The only names the hook command accepts, matched without regard to case.
    /// </summary>
    private static readonly string[] HookNames =
    {
        GameModeHooks.HookGameStart, GameModeHooks.HookPickStart, GameModeHooks.HookPickEnd, GameModeHooks.HookBattleStart,
        GameModeHooks.HookPointEnd, GameModeHooks.HookRoundEnd, GameModeHooks.HookGameEnd
    };
    private static HostRunner runner;

    private class BadCommand : Exception
    {
        public BadCommand(string message) : base(message) { }
    }

    public static int Main(string[] args)
    {
        // Invariant culture on every thread, so numbers print and parse with '.' whatever the
        // machine's locale is.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // With an argument, commands come from that file; otherwise they come from standard input
        // until it ends.
        TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;

        // Set before the plug-ins load, so anything they check at load already sees an offline
        // session with this process as master client.
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.IsMasterClient = true;
        Chainloader.LoadPlugins(typeof(RepentancePlugin).Assembly);
        // Added after the plug-ins load, into CardChoice.instance.cards, the pool that the offer,
        // pick and card commands search by name.
        foreach (var name in VanillaCards) AddVanillaCard(name);
        runner = new GameObject("Host").AddComponent<HostRunner>();
        // One frame runs before the startup report, so the patch list and the Cards.all count are
        // taken as they stand after that frame.
        UnityEngine.Engine.Step(Frame);
        Console.WriteLine("[host] Harmony patches: " + string.Join(", ", HarmonyLib.Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name)) +
                          $"; cards built: {Cards.all.Count}");

        string line;
        while ((line = input.ReadLine()) != null)
        {
            // Everything from the first '#' on is dropped and the rest is trimmed.
            string command = line.Contains('#') ? line.Substring(0, line.IndexOf('#')).Trim() : line.Trim();
            // A line that held only a comment is skipped without echo; a blank line with no '#' is
            // still echoed as "> " and then reported by Run as an empty line.
            if (command.Length == 0 && line.Contains('#')) continue;
            Console.WriteLine("> " + command);
            // Only BadCommand is caught here; any other exception leaves Main.
            try { Run(command); }
            catch (BadCommand e) { Console.WriteLine("bad command: " + e.Message); }
        }
        // The exit code is 0 even when some lines were bad commands.
        return 0;
    }

    /// <summary>A vanilla card of the game: a gun whose objectsToSpawn holds one effect named after the card.</summary>
    private static void AddVanillaCard(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var info = go.AddComponent<CardInfo>();
        info.cardName = name;
        go.AddComponent<Gun>().objectsToSpawn = new[] { new ObjectsToSpawn { effect = new GameObject(name) } };
        go.AddComponent<ApplyCardStats>();
        CardChoice.instance.cards.Add(info);
    }

    /// <summary>
    /// Splits the command on spaces and dispatches on the first word, which is matched
    /// case-sensitively; bad arguments throw BadCommand from Int, Num or PlayerOf.
    /// </summary>
    private static void Run(string command)
    {
        string[] w = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) throw new BadCommand("empty line");
        // Rejoins the words from index from with single spaces, so multi-word names such as
        // "Explosive Bullet" match; runs of spaces in the input collapse to one.
        string rest(int from) => string.Join(" ", w.Skip(from));
        switch (w[0])
        {
            case "players":
                // Players can be made only once; their ids run from 0 to n-1 in creation order.
                if (PlayerManager.instance.players.Count > 0) throw new BadCommand("the players are already made");
                int n = Int(w, 1);
                if (n < 1) throw new BadCommand("at least one player");
                // Players stand 6 units apart on the x axis: "players 3" puts them at x 0, 6 and
                // 12.
                for (int i = 0; i < n; i++) PlayerManager.instance.AddPlayer(new Vector3(6f * i, 0f, 0f));
                Console.WriteLine($"{n} players");
                break;
            case "wait":
                // Seconds become whole frames: "wait 0.5" gives 0.5 / (1/60) = 30 frames, and
                // anything under half a frame runs none.
                Frames(Mathf.RoundToInt(Num(w, 1) / Frame));
                break;
            case "hook":
                string hook = HookNames.FirstOrDefault(h => h.Equals(rest(1), StringComparison.OrdinalIgnoreCase))
                              ?? throw new BadCommand("unknown hook " + rest(1));
                // The flags are set before the hook runs, so its handlers see every player playing
                // at battle start and none playing at point end.
                if (hook == GameModeHooks.HookBattleStart) PlayerManager.instance.players.ForEach(p => p.data.isPlaying = true);
                if (hook == GameModeHooks.HookPointEnd) PlayerManager.instance.players.ForEach(p => p.data.isPlaying = false);
                RunHook(hook);
                break;
            case "offer":
                // Lists only the pool cards that PlayerIsAllowedCard lets this player have right
                // now.
                Console.WriteLine("offered: " + string.Join(", ", CardChoice.instance.Offers(PlayerOf(w, 1)).Select(c => c.cardName)));
                break;
            case "pick":
                var picker = PlayerOf(w, 1);
                // A card can be picked only while it is offered to that player; otherwise a line
                // is printed instead of a BadCommand and nothing is added.
                var offered = CardChoice.instance.Offers(picker).FirstOrDefault(c => c.cardName.Equals(rest(2), StringComparison.OrdinalIgnoreCase));
                if (offered == null) Console.WriteLine("not offered: " + rest(2));
                else Cards.instance.AddCardToPlayer(picker, offered, false, "", 0f, 0f, true);
                break;
            case "card":
                ShowCard(CardChoice.instance.cards.FirstOrDefault(c => c.cardName.Equals(rest(1), StringComparison.OrdinalIgnoreCase))
                         ?? throw new BadCommand("unknown card " + rest(1)));
                break;
            case "state":
                ShowState(PlayerOf(w, 1));
                break;
            case "move":
                PlayerOf(w, 1).transform.position = new Vector3(Num(w, 2), Num(w, 3), 0f);
                break;
            case "aim":
                PlayerOf(w, 1).data.input.aimDirection = new Vector3(Num(w, 2), Num(w, 3), 0f);
                break;
            case "shoot":
                PlayerOf(w, 1).data.weaponHandler.gun.Attack(1f, true, 1f, 1f, false);
                break;
            case "block":
                PlayerOf(w, 1).data.block.TryBlock();
                break;
            case "hit":
                var attacker = PlayerOf(w, 1);
                var victim = PlayerOf(w, 2);
                // The hit pushes from attacker toward victim; when both stand on the same spot the
                // direction is straight up rather than a zero vector.
                Vector2 dir = ((Vector2)(victim.transform.position - attacker.transform.position)).normalized;
                if (dir == Vector2.zero) dir = Vector2.up;
                // The damage vector's length is the amount: attacker at (0,0), victim at (6,0) and
                // "hit 0 1 30" give (30,0), magnitude 30, with no weapon and lethal on.
                victim.data.healthHandler.CallTakeDamage(dir * Num(w, 3), victim.transform.position, null, attacker, true);
                break;
            case "hp":
                PlayerOf(w, 1).data.health = Num(w, 2);
                break;
            case "key":
                // Key names parse without regard to case; KeyCode.None is refused.
                if (!Enum.TryParse(rest(1), true, out KeyCode key) || key == KeyCode.None) throw new BadCommand("unknown key " + rest(1));
                UnityEngine.Engine.PressKey(key);
                // Exactly one frame follows each press.
                Frames(1);
                break;
            default:
                throw new BadCommand("unknown command " + w[0]);
        }
    }

    /// <summary>
    /// A count of zero or less runs no frame.
    /// </summary>
    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++) UnityEngine.Engine.Step(Frame);
    }

    /// <summary>Runs the hooks under the name to their end while frames run.</summary>
    private static void RunHook(string name)
    {
        // done is set by Then only after the hooks' enumerator has ended; if that already happened
        // inside StartCoroutine, no frame runs at all.
        bool done = false;
        runner.StartCoroutine(Then(GameModeManager.TriggerHook(name), () => done = true));
        // Waits at most 3600 frames, 60 seconds at Frame; a hook still running then is left going
        // and the command returns anyway.
        for (int i = 0; !done && i < 60 * 60; i++) Frames(1);
    }

    /// <summary>
    /// Yielding routine nests it as a coroutine, so after runs only once routine has finished.
    /// </summary>
    private static IEnumerator Then(IEnumerator routine, Action after)
    {
        yield return routine;
        after();
    }

    private static void ShowCard(CardInfo card)
    {
        // Cards without a CustomCard, such as the vanilla ones, print empty mod initials.
        var custom = card.GetComponent<CustomCard>();
        Console.WriteLine($"card {card.cardName} | {card.rarity} | {card.colorTheme} | {(custom != null ? custom.ModInitials : "")}");
        foreach (var l in card.cardDestription.Split('\n')) Console.WriteLine("  " + l);
        foreach (var s in card.cardStats) Console.WriteLine($"  {(s.positive ? "+" : "-")} {s.stat}: {s.amount}");
        // A card with no art stops after its description and stats.
        if (card.cardArt == null) return;
        // The art is instantiated inside a 400x300 window and one frame runs before its sprite and
        // rect are read; the window is destroyed afterwards.
        var window = new GameObject("Art window", typeof(RectTransform));
        ((RectTransform)window.transform).sizeDelta = new Vector2(400f, 300f);
        var art = UnityEngine.Object.Instantiate(card.cardArt, window.transform);
        Frames(1);
        var image = art.GetComponent<Image>();
        var rt = (RectTransform)art.transform;
        string sprite = image.sprite != null ? $"{image.sprite.rect.width}x{image.sprite.rect.height} of {image.sprite.texture.width}x{image.sprite.texture.height}, {Opaque(image.sprite)} opaque" : "none";
        Console.WriteLine($"  art: sprite {sprite}; laid out {rt.sizeDelta.x}x{rt.sizeDelta.y} at {rt.anchoredPosition} in 400x300");
        UnityEngine.Object.Destroy(window);
    }

    private static int Opaque(Sprite sprite)
    {
        var r = sprite.rect;
        // Counts the pixels inside the sprite's rect whose alpha is above zero: a 10x10 rect with
        // 40 fully transparent pixels gives 60.
        return sprite.texture.GetPixels((int)r.x, (int)r.y, (int)r.width, (int)r.height).Count(c => c.a > 0f);
    }

    private static void ShowState(Player p)
    {
        var d = p.data;
        var g = d.weaponHandler.gun;
        var s = d.stats;
        Console.WriteLine($"player {p.playerID} at {(Vector2)p.transform.position}: cards [{string.Join(", ", d.currentCards.Select(c => c.cardName))}]");
        Console.WriteLine($"  health {d.health:0.##}/{d.maxHealth:0.##} dead {d.dead} playing {d.isPlaying}");
        Console.WriteLine($"  gun damage {g.damage:0.###} attackSpeed {g.attackSpeed:0.###} projectileSpeed {g.projectileSpeed:0.###} reloadTime {g.reloadTime:0.###}" +
            $" knockback {g.knockback:0.###} gravity {g.gravity:0.###} size {g.size:0.###} ammo {g.ammo} reflects {g.reflects} projectiles {g.numberOfProjectiles}" +
            $" spread {g.spread:0.###} evenSpread {g.evenSpread:0.###} cos {g.cos:0.###} slow {g.slow:0.###} percentageDamage {g.percentageDamage:0.###}" +
            $" damageAfterDistance {g.damageAfterDistanceMultiplier:0.###} ignoreWalls {g.ignoreWalls} color {g.projectileColor}" +
            $" effects [{string.Join(", ", g.objectsToSpawn.Select(o => o.effect != null ? o.effect.name : "?"))}]");
        Console.WriteLine($"  block healing {d.block.healing:0.##} cdMultiplier {d.block.cdMultiplier:0.###}");
        Console.WriteLine($"  stats movementSpeed {s.movementSpeed:0.###} gravity {s.gravity:0.###} jumps {s.numberOfJumps} respawns {s.respawns}" +
            $" size {s.sizeMultiplier:0.###} lifeSteal {s.lifeSteal:0.###} regen {s.regen:0.###}");
        // Only players carrying an IsaacPlayerState get the isaac and drawn lines.
        var state = p.GetComponent<RepentanceCards.Core.IsaacPlayerState>();
        if (state == null)
        {
            Console.WriteLine("  isaac: none");
            return;
        }
        Console.WriteLine($"  isaac: mantle {state.MantleCharges} damageMultiplier {state.DamageMultiplier():0.###}");
        // These private fields of IsaacPlayerState are read by name through Field, so a renamed
        // field there must be renamed here too.
        var mantle = Field<Component>(state, "mantleVisual");
        var bobby = Field<Component>(state, "bobby");
        var head = Field<Component>(state, "head");
        // Each part shows only when present and visible: bubble and familiar when their
        // SpriteRenderer is enabled, the head when its object is active.
        Console.WriteLine("  drawn: mantle bubble " + (mantle != null && mantle.GetComponent<SpriteRenderer>().enabled ? "shown" : "none") +
            "; familiar " + (bobby != null && bobby.GetComponent<SpriteRenderer>().enabled ? "at " + (Vector2)bobby.transform.position : "none") +
            "; head " + (head != null && head.gameObject.activeSelf ? Head(head.GetComponent<SpriteRenderer>()) : "none"));
    }

    /// <summary>
    /// Prints the head sprite's rect size; flipX set means the head faces left.
    /// </summary>
    private static string Head(SpriteRenderer sr)
        => $"{sr.sprite.rect.width}x{sr.sprite.rect.height} facing {(sr.flipX ? "left" : "right")}";

    /// <summary>
    /// Looks up a non-public instance field by exact name and returns its value as T, or null when
    /// the value is not a T.
    /// </summary>
    private static T Field<T>(object o, string name) where T : class
        => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o) as T;

    private static Player PlayerOf(string[] w, int i)
    {
        int id = Int(w, i);
        // Ids index PlayerManager.instance.players, so valid ones are 0 to count-1; before the
        // players command every id is refused.
        if (id < 0 || id >= PlayerManager.instance.players.Count) throw new BadCommand("no player " + id);
        return PlayerManager.instance.players[id];
    }

    /// <summary>
    /// Positions in messages count from 1 with the command as word 1: "move 0 x" fails Num at index
    /// 2 and reports "a number is wanted at 3"; a missing word gives the same message.
    /// </summary>
    private static int Int(string[] w, int i)
        => w.Length > i && int.TryParse(w[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : throw new BadCommand("a whole number is wanted at " + (i + 1));

    private static float Num(string[] w, int i)
        => w.Length > i && float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new BadCommand("a number is wanted at " + (i + 1));
}
