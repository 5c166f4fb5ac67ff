/*
 * Defines eight devil-deal item cards, all in the Leviathan set with the EvilPurple theme, each
 * giving a fallback art name next to its IsaacId. Each ApplyTemplate writes fixed values into the
 * gun, stat and block templates. Every card sets a health value below 1, and its StatLines show
 * that value through IsaacCard.DevilDeal as the price, so 0.8 becomes -20%. Whore of Babylon and
 * The Book of Belial put only that health price in their template, and their damage bonus is
 * stated in the Effect text. The other stat lines restate the template numbers as percentages.
 */
using RepentanceCards.Core;
using UnityEngine;

namespace RepentanceCards.Cards
{
    public class Pentagram : IsaacCard
    {
        public override string Title { get; } = "Pentagram";
        public override string Quote { get; } = "DMG up";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override int IsaacId => 51;
        public override string FallbackArt => "devil";
        public override IsaacSet Set => IsaacSet.Leviathan;
        /// <summary>
        /// A plain trade: damage 1.4 is the "+40%" line, and health 0.8 is the "-20%" deal.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.damage = 1.4f; stats.health = 0.8f; }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Damage", "+40%"), IsaacCard.DevilDeal("-20%") };
    }

    public class TheMark : IsaacCard
    {
        public override string Title { get; } = "The Mark";
        public override string Quote { get; } = "DMG + speed up";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override int IsaacId => 79;
        public override string FallbackArt => "devil";
        public override IsaacSet Set => IsaacSet.Leviathan;
        /// <summary>
        /// All three values sit on one line. The 1.25 damage, 1.15 movement speed and 0.85 health
        /// match "+25%", "+15%" and the "-15%" deal, in that order.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.damage = 1.25f; stats.movementSpeed = 1.15f; stats.health = 0.85f; }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Damage", "+25%"), IsaacCard.Up("Move speed", "+15%"), IsaacCard.DevilDeal("-15%") };
    }

    public class Abaddon : IsaacCard
    {
        public override string Title { get; } = "Abaddon";
        public override string Quote { get; } = "DMG up + fear shot";
        public override string Effect { get; } = "Your shots terrify (slow) enemies.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override int IsaacId => 230;
        public override string FallbackArt => "devil";
        public override IsaacSet Set => IsaacSet.Leviathan;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The 0.25 slow is what the "Fear: Slow" line and the Effect text refer to. The 1.6
            // damage is shown as "+60%".
            gun.damage = 1.6f; gun.slow = 0.25f;       // slow on hit
            // This card has the largest damage gain of the set and also the steepest price: 0.65
            // health, shown as "-35%".
            stats.movementSpeed = 1.2f; stats.health = 0.65f;
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Damage", "+60%"), IsaacCard.Up("Move speed", "+20%"),
            IsaacCard.Up("Fear", "Slow"), IsaacCard.DevilDeal("-35%")
        };
    }

    public class LordOfThePit : IsaacCard
    {
        public override string Title { get; } = "Lord of the Pit";
        public override string Quote { get; } = "Demon wings";
        public override string Effect { get; } = "Flight: low gravity and extra jumps.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override int IsaacId => 82;
        public override string FallbackArt => "wings_dark";
        public override IsaacSet Set => IsaacSet.Leviathan;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Gravity 0.3 is displayed as "-70%" and three jumps as "+3". The same pair appears on
            // Spirit of the Night and on The Lost character.
            stats.gravity = 0.3f; stats.numberOfJumps = 3; stats.movementSpeed = 1.1f; stats.health = 0.85f;
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Gravity", "-70%"), IsaacCard.Up("Jumps", "+3"),
            IsaacCard.Up("Move speed", "+10%"), IsaacCard.DevilDeal("-15%")
        };
    }

    public class SpiritOfTheNight : IsaacCard
    {
        public override string Title { get; } = "Spirit of the Night";
        public override string Quote { get; } = "Scary";
        public override string Effect { get; } = "Flight + spectral shots that pass through walls.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override int IsaacId => 159;
        public override string FallbackArt => "ghost";
        public override IsaacSet Set => IsaacSet.Leviathan;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Setting ignoreWalls gives the spectral shots. Unlike Lord of the Pit there is no
            // movement-speed change, and the price is 0.8 health, shown as "-20%".
            gun.ignoreWalls = true; stats.gravity = 0.3f; stats.numberOfJumps = 3; stats.health = 0.8f;
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Spectral shots", "Yes"), IsaacCard.Up("Gravity", "-70%"),
            IsaacCard.Up("Jumps", "+3"), IsaacCard.DevilDeal("-20%")
        };
    }

    public class WhoreOfBabylon : IsaacCard
    {
        public override string Title { get; } = "Whore of Babylon";
        public override string Quote { get; } = "Curse up";
        public override string Effect { get; } = "Below half health, your shots deal +50% damage.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override int IsaacId => 122;
        public override string FallbackArt => "devil";
        public override IsaacSet Set => IsaacSet.Leviathan;
        /// <summary>
        /// The template holds only the 0.85 health price. The below-half-health damage bonus is not
        /// one of the values set here.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { stats.health = 0.85f; }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Low-HP damage", "+50%"), IsaacCard.DevilDeal("-15%")
        };
    }

    public class BookOfBelial : IsaacCard
    {
        public override string Title { get; } = "The Book of Belial";
        public override string Quote { get; } = "Temporary DMG up";
        public override string Effect { get; } = "Blocking reads the book: +60% damage for 3 seconds.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override int IsaacId => 34;
        public override string FallbackArt => "book";
        public override IsaacSet Set => IsaacSet.Leviathan;
        /// <summary>
        /// As with Whore of Babylon, only the 0.85 health price is written to the template. The
        /// block-triggered damage boost is not one of these values.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { stats.health = 0.85f; }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Damage after block", "+60%"), IsaacCard.DevilDeal("-15%")
        };
    }

    public class CeremonialRobes : IsaacCard
    {
        public override string Title { get; } = "Ceremonial Robes";
        public override string Quote { get; } = "Sinful protection";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override int IsaacId => 216;
        public override string FallbackArt => "devil";
        public override IsaacSet Set => IsaacSet.Leviathan;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Touches all three templates: gun damage, block cooldown and health. The same 0.85
            // shortens the block cooldown ("-15%") and also lowers health (the "-15%" deal).
            gun.damage = 1.25f; block.cdMultiplier = 0.85f; stats.health = 0.85f;
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Damage", "+25%"), IsaacCard.Up("Block cooldown", "-15%"), IsaacCard.DevilDeal("-15%")
        };
    }
}
