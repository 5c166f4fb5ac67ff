/*
 * Finds the OnHit spawn entries on base game cards for homing, poison, explosive and cold shots,
 * and appends copies of them to a gun's objectsToSpawn. Find matches card prefab names or titles
 * against normalised candidate names, skips modded cards and caches each hit. Borrow applies the
 * effects at once or queues the request, and ResolvePending retries the queue later, logging any
 * effects that still cannot be found. Get hands out fresh copies without touching a gun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnboundLib.Cards;

namespace RepentanceCards.Core
{
    /// <summary>
    /// Borrows the OnHit projectile effects that the base game ships with as
    /// vanilla cards (Homing, Poison, Explosive Bullet, Cold Bullets) so our
    /// cards can grant them. Each granted effect entry is a fresh copy.
    /// </summary>
    internal static class VanillaEffects
    {
        public const string Homing = "homing";
        public const string Poison = "poison";
        public const string Explosive = "explosive";
        public const string Cold = "cold";

        /// <summary>
        /// Several spellings per key. After Norm, both Explosive Bullet forms reduce to
        /// explosivebullet, so either prefab naming matches.
        /// </summary>
        private static readonly Dictionary<string, string[]> CandidateNames =
            new Dictionary<string, string[]>
            {
                // card names as prefab name / title
                { Homing,    new[] { "Homing" } },
                { Poison,    new[] { "Poison" } },
                { Explosive, new[] { "Explosive bullet", "Explosive Bullet", "Explosive" } },
                { Cold,      new[] { "Cold bullets", "Cold Bullets" } }
            };

        /// <summary>
        /// A borrow that could not be resolved yet because the vanilla card
        /// was not found; it is retried by ResolvePending.
        /// </summary>
        private class Pending
        {
            public Gun Gun;
            public string[] Effects;
            public string Owner;
        }

        private static readonly List<Pending> pending = new List<Pending>();

        /// <summary>
        /// Holds the base cards' own arrays, never the copies. Only successful lookups are cached,
        /// so a miss rescans every card on the next call.
        /// </summary>
        private static readonly Dictionary<string, ObjectsToSpawn[]> cache =
            new Dictionary<string, ObjectsToSpawn[]>();

        /// <summary>
        /// Strips spaces and a (Clone) suffix, then lowercases. For example, Explosive
        /// Bullet(Clone) becomes explosivebullet, and null becomes an empty string.
        /// </summary>
        private static string Norm(string s)
            => (s ?? "").Replace(" ", "").Replace("(Clone)", "").ToLowerInvariant();

        /// <summary>
        /// Every card the game knows of: CardChoice.cards plus ModdingUtils'
        /// all-cards list, without duplicates.
        /// </summary>
        private static IEnumerable<CardInfo> AllVanillaCards()
        {
            var all = new List<CardInfo>();
            // Each source has its own try, so a failure in one list still leaves the other list's
            // cards. Distinct uses default equality.
            try
            {
                if (CardChoice.instance != null && CardChoice.instance.cards != null)
                    all.AddRange(CardChoice.instance.cards.Where(c => c != null));
            }
            catch { }
            try { all.AddRange(ModdingUtils.Utils.Cards.all.Where(c => c != null)); } catch { }
            return all.Distinct();
        }

        private static ObjectsToSpawn[] Find(string effect)
        {
            ObjectsToSpawn[] cached;
            if (cache.TryGetValue(effect, out cached) && cached != null) return cached;
            string[] names;
            if (!CandidateNames.TryGetValue(effect, out names)) return null;
            var wanted = names.Select(Norm).ToArray();
            foreach (var card in AllVanillaCards())
            {
                var prefab = Norm(card.gameObject.name);
                var title = Norm(card.cardName);
                bool match = wanted.Contains(prefab) || wanted.Contains(title);
                if (!match) continue;

                var mod = card.gameObject.GetComponent<UnboundLib.Cards.CustomCard>();
                if (mod != null) continue; // only borrow genuine vanilla cards

                var gun = card.gameObject.GetComponent<Gun>();
                // A matching card without a Gun, or with no spawn entries, does not count, and the
                // search moves on to the next card.
                if (gun != null && gun.objectsToSpawn != null && gun.objectsToSpawn.Length > 0)
                {
                    cache[effect] = gun.objectsToSpawn;
                    return gun.objectsToSpawn;
                }
            }
            return null;
        }

        public static void Borrow(Gun gun, string[] effects, string owner)
        {
            // The first attempt does not log. On failure, the same gun and effect list are queued
            // for ResolvePending.
            if (!TryApply(gun, effects, owner, false))
                pending.Add(new Pending { Gun = gun, Effects = effects, Owner = owner });
        }

        private static bool TryApply(Gun gun, string[] effects, string owner, bool logMissing)
        {
            // A null gun counts as done, so it is never queued, and a queued one is dropped on the
            // next pass.
            if (gun == null) return true;
            var found = new List<ObjectsToSpawn>();
            foreach (var e in effects)
            {
                var result = Find(e);
                // All or nothing: one missing effect returns false before the gun is touched, so
                // the gun never holds a partial set.
                if (result == null)
                {
                    if (logMissing) RepentancePlugin.Log.LogWarning($"[{owner}] could not find vanilla effect '{e}'");
                    return false;
                }
                found.AddRange(result);
            }
            // Existing entries are kept and the copies are appended after them, so each successful
            // call appends another set.
            var all = gun.objectsToSpawn != null ? gun.objectsToSpawn.ToList() : new List<ObjectsToSpawn>();
            foreach (var o in found) all.Add(Clone(o));
            gun.objectsToSpawn = all.ToArray();
            return true;
        }

        /// <summary>A clean copy (stacks reset) of one effect entry.</summary>
        public static ObjectsToSpawn Clone(ObjectsToSpawn o) => new ObjectsToSpawn
        {
            effect = o.effect,
            direction = o.direction,
            spawnOn = o.spawnOn,
            spawnAsChild = o.spawnAsChild,
            numberOfSpawns = o.numberOfSpawns,
            normalOffset = o.normalOffset,
            stickToBigTargets = o.stickToBigTargets,
            stickToAllTargets = o.stickToAllTargets,
            zeroZ = o.zeroZ,
            AddToProjectile = o.AddToProjectile,
            removeScriptsFromProjectileObject = o.removeScriptsFromProjectileObject,
            scaleStacks = o.scaleStacks,
            scaleStackM = o.scaleStackM,
            scaleFromDamage = o.scaleFromDamage,
            stacks = 0
        };

        /// <summary>Retry pass for borrows waiting on a card that was not
        /// found yet.</summary>
        public static void ResolvePending()
        {
            // Walks backwards so that RemoveAt cannot shift an entry that has not been visited
            // yet.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                var p = pending[i];
                if (TryApply(p.Gun, p.Effects, p.Owner, true))
                    pending.RemoveAt(i);
            }
        }

        /// <summary>Logs the prefab names of all vanilla cards currently seen
        /// and whether each borrowed effect resolves.</summary>
        public static void LogVanillaCards()
        {
            // Resolves the queue first, so the per-effect report below reflects the state after a
            // retry.
            ResolvePending();
            var names = AllVanillaCards()
                .Where(c => c.gameObject.GetComponent<UnboundLib.Cards.CustomCard>() == null)
                .Select(c => c.gameObject.name)
                .OrderBy(n => n)
                .ToArray();
            RepentancePlugin.Log.LogInfo($"Vanilla cards seen ({names.Length}): " + string.Join(", ", names));
            foreach (var kv in CandidateNames)
                RepentancePlugin.Log.LogInfo($"Vanilla effect '{kv.Key}': {(Find(kv.Key) != null ? "found" : "MISSING")}");
        }

        /// <summary>
        /// Every call returns new copies with stacks at 0. An unknown or unresolved effect gives an
        /// empty array rather than null.
        /// </summary>
        public static ObjectsToSpawn[] Get(string effect)
            => (Find(effect) ?? new ObjectsToSpawn[0]).Select(Clone).ToArray();
    }
}
