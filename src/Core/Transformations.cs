/*
 * Awards transformation cards once a player owns enough distinct items from a set. Each Def pairs
 * a set with its transformation card title, banner text and item titles. RegisterHiddenCard must
 * have stored a card for a set before CheckAllPlayers can award it. Every client queues the banner
 * on the player's IsaacPlayerState, but only the master client or an offline game adds the card.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using ModdingUtils.Utils;
using RepentanceCards.Cards;
using RepentanceCards.Core;

namespace RepentanceCards.Core
{
    /// <summary>
    /// Isaac transformations (Guppy, Seraphim, Leviathan, Spun, Fun Guy): once
    /// a player owns 3 distinct items of a set, the matching transformation
    /// card is awarded.
    /// </summary>
    internal static class Transformations
    {
        /// <summary>
        /// The number of distinct item titles from one set needed to transform.
        /// </summary>
        public const int ItemsNeeded = 3;

        private class Def
        {
            public IsaacSet Set;
            public string CardTitle;
            public string Banner;
            public string[] Items;
        }

        private static readonly Def[] Defs =
        {
            new Def { Set = IsaacSet.Guppy, CardTitle = "Guppy", Banner = "GUPPY!",
                Items = new[] { "Guppy's Head", "Guppy's Paw", "Guppy's Tail", "Guppy's Hairball", "Guppy's Collar", "Dead Cat" } },
            new Def { Set = IsaacSet.Seraphim, CardTitle = "Seraphim", Banner = "SERAPHIM!",
                Items = new[] { "The Halo", "Holy Grail", "Dead Dove", "Rosary", "Holy Light", "Holy Mantle", "Sacred Heart", "Godhead" } },
            new Def { Set = IsaacSet.Leviathan, CardTitle = "Leviathan", Banner = "LEVIATHAN!",
                Items = new[] { "Pentagram", "The Mark", "Abaddon", "Lord of the Pit", "Spirit of the Night",
                                "Whore of Babylon", "The Book of Belial", "Ceremonial Robes", "The Pact", "Brimstone" } },
            new Def { Set = IsaacSet.Spun, CardTitle = "Spun", Banner = "SPUN!",
                Items = new[] { "Roid Rage", "Synthoil", "Experimental Treatment", "Adrenaline", "Euthanasia", "Growth Hormones", "Speed Ball" } },
            new Def { Set = IsaacSet.FunGuy, CardTitle = "Fun Guy", Banner = "FUN GUY!",
                Items = new[] { "Odd Mushroom (Thin)", "Odd Mushroom (Large)", "1up!", "Blue Cap", "Mini Mush", "Magic Mushroom" } },
        };

        /// <summary>
        /// Transformation cards by set. A set with no registered card is never awarded.
        /// </summary>
        private static readonly Dictionary<IsaacSet, CardInfo> hiddenCards = new Dictionary<IsaacSet, CardInfo>();

        /// <summary>
        /// A later call for the same set replaces the stored card.
        /// </summary>
        public static void RegisterHiddenCard(IsaacSet set, CardInfo card)
        {
            hiddenCards[set] = card;
            try { ModdingUtils.Utils.Cards.instance.AddHiddenCard(card); }
            catch (Exception e) { RepentancePlugin.Log.LogError("AddHiddenCard failed: " + e); }
        }

        /// <summary>
        /// Sets outside the switch get an empty label.
        /// </summary>
        public static string SetLabel(IsaacSet set)
        {
            switch (set)
            {
                case IsaacSet.Guppy: return "Guppy item";
                case IsaacSet.Seraphim: return "Angel item";
                case IsaacSet.Leviathan: return "Devil item";
                case IsaacSet.Spun: return "Syringe item";
                case IsaacSet.FunGuy: return "Mushroom item";
                default: return "";
            }
        }

        /// <summary>Awards transformations; returns true if any were granted.</summary>
        public static bool CheckAllPlayers()
        {
            if (PlayerManager.instance == null) return false;
            // Only this client adds cards, so a transformation is granted once and not once per
            // client.
            bool isAuthority = PhotonNetwork.OfflineMode || PhotonNetwork.IsMasterClient;
            bool granted = false;

            foreach (Player player in PlayerManager.instance.players.ToArray())
            {
                if (player == null || player.data == null) continue;
                // Marking dirty forces a recount so cards just added are seen even if the list
                // length happens to match the cached one.
                var state = player.gameObject.GetOrAddComponent<IsaacPlayerState>();
                state.MarkDirty();

                foreach (Def def in Defs)
                {
                    // A player who already has the transformation card is skipped, so it is not
                    // awarded twice.
                    if (state.Has(def.CardTitle)) continue;
                    // Copies count once: two Guppy's Head plus Dead Cat make 2, which is below 3.
                    if (state.DistinctOwned(def.Items) < ItemsNeeded) continue;
                    if (!hiddenCards.TryGetValue(def.Set, out CardInfo card) || card == null) continue;

                    // Announced once the transformation round actually starts
                    state.QueueAnnouncement(def.Banner);

                    // Non-authority clients stop after queuing the banner, so they show the banner
                    // without adding the card.
                    if (!isAuthority) continue;
                    try
                    {
                        ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, card, false, "", 0f, 0f, true);
                        granted = true;
                        RepentancePlugin.Log.LogInfo(string.Format("Player {0} transformed: {1}", player.playerID, def.CardTitle));
                    }
                    catch (Exception e) { RepentancePlugin.Log.LogError("Could not award transformation: " + e); }
                }
            }
            // True only if this client added at least one card.
            return granted;
        }
    }
}
