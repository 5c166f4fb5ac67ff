/*
 * Builds every card type through UnboundLib's CustomCard.BuildCard and indexes the resulting
 * CardInfo objects by title, as items and as characters. RegisterAll builds items, then
 * characters, then five hidden transformation cards. Each hidden card is passed with its IsaacSet
 * to Transformations.RegisterHiddenCard. A failure building one type is logged so the remaining
 * types are still attempted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnboundLib.Cards;
using RepentanceCards.Cards;

namespace RepentanceCards.Core
{
    internal static class CardRegistry
    {
        /// <summary>
        /// Case-insensitive title lookup; a later card with the same title replaces the earlier one
        /// here but stays in the lists.
        /// </summary>
        private static readonly Dictionary<string, CardInfo> byTitle = new Dictionary<string, CardInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<CardInfo> items = new List<CardInfo>();
        private static readonly List<CardInfo> characters = new List<CardInfo>();

        /// <summary>
        /// Entries that compare equal to null, including destroyed Unity objects, are skipped on
        /// each enumeration.
        /// </summary>
        public static IEnumerable<CardInfo> Characters => characters.Where(c => c != null);
        public static IEnumerable<CardInfo> Items => items.Where(c => c != null);

        public static CardInfo Get(string title)
        {
            // Returns null for an unknown title; a null title throws from TryGetValue.
            return byTitle.TryGetValue(title, out var c) ? c : null;
        }

        private static void Remember(CardInfo card, bool isItem)
        {
            if (card == null) return;
            byTitle[card.cardName] = card;
            if (isItem) items.Add(card);
            // Character status comes from the CharacterCard component, independent of isItem.
            if (card.GetComponent<CharacterCard>() != null) characters.Add(card);
        }

        private static void Build<T>() where T : IsaacCard
        {
            // A type counts as an item unless it derives from CharacterCard or TransformationCard.
            bool isItem = !typeof(CharacterCard).IsAssignableFrom(typeof(T)) &&
                          !typeof(TransformationCard).IsAssignableFrom(typeof(T));
            try
            {
                // Exceptions are caught per type, so one bad card doesn't stop the rest of
                // RegisterAll.
                CustomCard.BuildCard<T>(card => Remember(card, isItem));
            }
            catch (Exception e)
            {
                RepentancePlugin.Log.LogError($"Failed to build {typeof(T).Name}: {e}");
            }
        }

        private static void BuildHidden<T>(IsaacSet set) where T : TransformationCard
        {
            try
            {
                // Hidden cards are never items; besides being remembered, each is handed to
                // Transformations with its set.
                CustomCard.BuildCard<T>(card =>
                {
                    Remember(card, false);
                    Transformations.RegisterHiddenCard(set, card);
                });
            }
            catch (Exception e)
            {
                RepentancePlugin.Log.LogError($"Failed to build {typeof(T).Name}: {e}");
            }
        }

        /// <summary>
        /// The call order fixes the order of the items and characters lists; DebugTools' F5 cycles
        /// characters in that order.
        /// </summary>
        public static void RegisterAll()
        {
            // Items
            Build<Pentagram>();
            Build<TheMark>();
            Build<Abaddon>();
            Build<LordOfThePit>();
            Build<SpiritOfTheNight>();
            Build<WhoreOfBabylon>();
            Build<BookOfBelial>();
            Build<CeremonialRobes>();
            Build<TheHalo>();
            Build<HolyGrail>();
            Build<DeadDove>();
            Build<Rosary>();
            Build<HolyLight>();
            Build<HolyMantle>();
            Build<SacredHeart>();
            Build<Godhead>();
            Build<SpoonBender>();
            Build<RubberCement>();
            Build<OuijaBoard>();
            Build<WiggleWorm>();
            Build<LumpOfCoal>();
            Build<Proptosis>();
            Build<Ipecac>();
            Build<Technology>();
            Build<MutantSpider>();
            Build<TwentyTwenty>();
            Build<SpiderBite>();
            Build<TheCommonCold>();
            Build<CricketsHead>();
            Build<WireCoatHanger>();
            Build<TammysHead>();
            Build<YumHeart>();
            Build<NineVolt>();
            Build<BloodyLust>();
            Build<BrotherBobby>();
            Build<CharmOfTheVampire>();
            Build<RoidRage>();
            Build<Synthoil>();
            Build<ExperimentalTreatment>();
            Build<Adrenaline>();
            Build<Euthanasia>();
            Build<GuppysHead>();
            Build<GuppysPaw>();
            Build<GuppysTail>();
            Build<GuppysHairball>();
            Build<GuppysCollar>();
            Build<OddMushroomThin>();
            Build<OddMushroomLarge>();
            Build<OneUp>();
            Build<BlueCap>();
            // Characters
            Build<IsaacCharacter>();
            Build<MagdaleneCharacter>();
            Build<CainCharacter>();
            Build<JudasCharacter>();
            Build<BlueBabyCharacter>();
            Build<EveCharacter>();
            Build<SamsonCharacter>();
            Build<AzazelCharacter>();
            Build<LazarusCharacter>();
            Build<EdenCharacter>();
            Build<TheLostCharacter>();
            Build<LilithCharacter>();
            Build<KeeperCharacter>();
            // Hidden transformation cards
            BuildHidden<GuppyTransformation>(IsaacSet.Guppy);
            BuildHidden<SeraphimTransformation>(IsaacSet.Seraphim);
            BuildHidden<LeviathanTransformation>(IsaacSet.Leviathan);
            BuildHidden<SpunTransformation>(IsaacSet.Spun);
            BuildHidden<FunGuyTransformation>(IsaacSet.FunGuy);
        }
    }
}
