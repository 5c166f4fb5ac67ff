/*
 * Polls debug keys once per call, gated by the DebugKeys config entry. F11 reloads the config at
 * any time. The other keys act only in Photon offline mode, on the player LocalPlayer finds. F5
 * and F6 cycle through registered characters and items with counters kept between presses; F7 to
 * F10 shoot, block, log state or rerun the battle-start refresh. Any exception is logged as a
 * warning and the remaining keys for that call are skipped.
 */
using System.Linq;
using Photon.Pun;
using RepentanceCards.Cards;

namespace RepentanceCards.Core
{
    /// <summary>
    /// Debugging keys for exercising a fresh deck quickly:
    ///   F11 reload the config. Offline only: F5 give the next character card; F6 give the next
    ///   item; F7 fire one shot; F8 force one block; F9 log the current state (cards, health,
    ///   damage); F10 re-run the start-of-battle state refresh.
    /// Disable via the TestKeys entry in the BepInEx config.
    /// </summary>
    internal static class DebugTools
    {
        /// <summary>
        /// Counters grow without bound and are used modulo the list size, so repeated presses wrap
        /// around.
        /// </summary>
        private static int nextCharacter;
        private static int nextItem;

        private static Player LocalPlayer()
        {
            if (PlayerManager.instance == null) return null;
            // The local player is the one whose Photon view IsMine; null if there is none or no
            // PlayerManager.
            return PlayerManager.instance.players.FirstOrDefault(p =>
                p != null && p.data != null && p.data.view != null && p.data.view.IsMine);
        }

        public static void Tick()
        {
            // The null check covers calls made before the config entry is bound.
            if (RepentancePlugin.DebugKeys == null || !RepentancePlugin.DebugKeys.Value) return;
            try
            {
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F11))
                {
                    RepentancePlugin.Instance.Config.Reload();
                    RepentancePlugin.Log.LogInfo($"[debug] config reloaded: ArtSize={RepentancePlugin.ArtScale.Value} ArtOffsetY={RepentancePlugin.ArtOffsetY.Value}");
                }
                // Everything below runs only in offline mode.
                if (!Photon.Pun.PhotonNetwork.OfflineMode) return; // offline-only content shortcuts
                var player = LocalPlayer();
                if (player == null) return;
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F5))
                {
                    var chars = CardRegistry.Characters.ToList();
                    if (chars.Count > 0)
                    {
                        // Registration order; e.g. with 13 registered characters the 14th press
                        // gives the first one again.
                        var c = chars[nextCharacter++ % chars.Count];
                        RepentancePlugin.Log.LogInfo($"[debug] giving character {c.cardName}");
                        ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, c, false, "", 0, 0, true);
                    }
                }
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F6))
                {
                    // Items are re-sorted by name on each press, so F6 cycles alphabetically
                    // rather than in registration order.
                    var items = CardRegistry.Items.OrderBy(c => c.cardName).ToList();
                    if (items.Count > 0)
                    {
                        var c = items[nextItem++ % items.Count];
                        RepentancePlugin.Log.LogInfo($"[debug] giving item {c.cardName}");
                        ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, c, false, "", 0, 0, true);
                    }
                }
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F7))
                    player.data.weaponHandler.gun.Attack(1f, true, 1f, 1f, false);
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F8))
                    player.data.block.TryBlock();
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F9))
                {
                    var state = player.GetComponent<IsaacPlayerState>();
                    // With no IsaacPlayerState the multiplier shows 1 and mantle charges 0.
                    RepentancePlugin.Log.LogInfo($"[debug] cards: {string.Join(", ", player.data.currentCards.Select(c => c.cardName).ToArray())}" +
                        $" | hp {player.data.health:0}/{player.data.maxHealth:0} | dmgMult {(state != null ? state.DamageMultiplier() : 1f):0.00}" +
                        $" | mantle {(state != null ? state.MantleCharges : 0)}" +
                        $" | gun dmg {player.data.weaponHandler.gun.damage:0.00} atk {player.data.weaponHandler.gun.attackSpeed:0.00}");
                }
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F10))
                {
                    // Player state is refreshed before transformations are checked.
                    IsaacPlayerState.OnBattleStartAll();
                    // The result only says whether any transformation was awarded, and it is only
                    // logged.
                    bool awarded = Transformations.CheckAllPlayers();
                    RepentancePlugin.Log.LogInfo($"[debug] battle-start refresh, transformation awarded: {awarded}");
                }
            }
            catch (System.Exception e)
            {
                RepentancePlugin.Log.LogWarning("[debug] " + e);
            }
        }
    }
}
