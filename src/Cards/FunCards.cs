/*
 * Defines Isaac-themed cards as subclasses of IsaacCard. Each card gives display data: title,
 * quote, rarity, theme colour, fallback art, and an item id and set where it has them. Each card
 * pairs two parts: ApplyTemplate writes values onto the Gun, CharacterStatModifiers and Block it
 * is handed, and StatLines describes those same values through the Up and Down helpers. Most
 * values are factors around 1, so health 1.35 is shown as +35%, while an attackSpeed of 0.75 is
 * shown as +25%. Cards that share an IsaacSet value form the groups that transformation cards name
 * in TransformsFrom.
 */
using System;
using RepentanceCards.Core;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;

namespace RepentanceCards.Cards
{
    /// <summary>
    /// One of the four IsaacSet.Guppy cards in this file; health 1.35 is the factor its single stat
    /// line reports as +35%.
    /// </summary>
    public class GuppysPaw : IsaacCard
    {
        public override string Title => "Guppy's Paw";
        public override string Quote => "Soul converter";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.MagicPink;
        public override int IsaacId => 133;
        public override string FallbackArt => "guppy";
        public override IsaacSet Set => IsaacSet.Guppy;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { stats.health = 1.35f; }
        public override CardInfoStat[] StatLines => new[] { Up("Health", "+35%") };
    }

    /// <summary>
    /// Ammo is written as a flat 2 and reported as +2, while reloadTime 0.75 is a factor reported
    /// as -25%, so a value below 1 here means a shorter reload.
    /// </summary>
    public class GuppysTail : IsaacCard
    {
        public override string Title => "Guppy's Tail";
        public override string Quote => "Cursed?";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.MagicPink;
        public override int IsaacId => 134;
        public override string FallbackArt => "guppy";
        public override IsaacSet Set => IsaacSet.Guppy;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.ammo = 2; gun.reloadTime = 0.75f; }
        public override CardInfoStat[] StatLines => new[] { Up("Ammo", "+2"), Up("Reload time", "-25%") };
    }

    public class GuppysHairball : IsaacCard
    {
        public override string Title => "Guppy's Hairball";
        public override string Quote => "Swing it";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.MagicPink;
        public override int IsaacId => 187;
        public override string FallbackArt => "guppy";
        public override IsaacSet Set => IsaacSet.Guppy;
        /// <summary>
        /// Damage 1.15 and knockback 1.75 are factors shown as +15% and +75%; size is set to 0.30
        /// with no percentage, and its stat line only says the hitbox gets bigger.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.damage = 1.15f; gun.knockback = 1.75f; gun.size = 0.30f; }
        public override CardInfoStat[] StatLines => new[] { Up("Damage", "+15%"), Up("Knockback", "+75%"), Up("Hitbox", "Bigger") };
    }

    /// <summary>
    /// Trades health for a respawn: respawns 1 is shown as one extra life and health 0.90 as -10%,
    /// the only Guppy card here with a Down line.
    /// </summary>
    public class GuppysCollar : IsaacCard
    {
        public override string Title => "Guppy's Collar";
        public override string Quote => "Eternal life?";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.MagicPink;
        public override int IsaacId => 212;
        public override string FallbackArt => "guppy";
        public override IsaacSet Set => IsaacSet.Guppy;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { stats.respawns = 1; stats.health = 0.90f; }
        public override CardInfoStat[] StatLines => new[] { Up("Extra life", "+1"), Down("Health", "-10%") };
    }

    /// <summary>
    /// One of the FunGuy cards; attackSpeed 0.75 is shown as +25% but damage 0.9 as -10%, so a
    /// factor below 1 is an upgrade for attackSpeed and a penalty for damage.
    /// </summary>
    public class OddMushroomThin : IsaacCard
    {
        public override string Title => "Odd Mushroom (Thin)";
        public override string Quote => "Tears + speed up, DMG down";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.NatureBrown;
        public override int IsaacId => 120;
        public override string FallbackArt => "mushroom";
        public override IsaacSet Set => IsaacSet.FunGuy;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            // sizeMultiplier 0.85 shrinks the player and is listed only as Smaller, without a
            // percentage.
            gun.attackSpeed = 0.75f; gun.damage = 0.9f; stats.movementSpeed = 1.15f; stats.sizeMultiplier = 0.85f;
        }
        public override CardInfoStat[] StatLines => new[] { Up("Attack speed", "+25%"), Up("Move speed", "+15%"), Up("Size", "Smaller"), Down("Damage", "-10%") };
    }

    /// <summary>
    /// Raises damage, health and size above 1 and lowers movement speed below it, so move speed and
    /// size go the opposite way from the thin variant.
    /// </summary>
    public class OddMushroomLarge : IsaacCard
    {
        public override string Title => "Odd Mushroom (Large)";
        public override string Quote => "DMG + HP up, speed down";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.NatureBrown;
        public override int IsaacId => 121;
        public override string FallbackArt => "mushroom";
        public override IsaacSet Set => IsaacSet.FunGuy;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            gun.damage = 1.15f; stats.health = 1.20f; stats.movementSpeed = 0.90f; stats.sizeMultiplier = 1.15f;
        }
        public override CardInfoStat[] StatLines => new[] { Up("Damage", "+15%"), Up("Health", "+20%"), Down("Move speed", "-10%"), Down("Size", "Bigger") };
    }

    /// <summary>
    /// Sets the same respawns value as GuppysCollar but without its health penalty, and belongs to
    /// the FunGuy set instead of the Guppy set.
    /// </summary>
    public class OneUp : IsaacCard
    {
        public override string Title => "1up!";
        public override string Quote => "Extra life";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.NatureBrown;
        public override int IsaacId => 11;
        public override string FallbackArt => "mushroom";
        public override IsaacSet Set => IsaacSet.FunGuy;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { stats.respawns = 1; }
        public override CardInfoStat[] StatLines => new[] { Up("Extra life", "+1") };
    }

    /// <summary>
    /// attackSpeed and projectileSpeed are both 0.85, yet the first is reported as +15% and the
    /// second as -15%, because a lower attackSpeed means faster fire while a lower projectileSpeed
    /// means slower shots.
    /// </summary>
    public class BlueCap : IsaacCard
    {
        public override string Title => "Blue Cap";
        public override string Quote => "HP + tears up, shot speed down";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.NatureBrown;
        public override int IsaacId => 342;
        public override string FallbackArt => "mushroom";
        public override IsaacSet Set => IsaacSet.FunGuy;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            stats.health = 1.15f; gun.attackSpeed = 0.85f; gun.projectileSpeed = 0.85f;
        }
        public override CardInfoStat[] StatLines => new[] { Up("Health", "+15%"), Up("Attack speed", "+15%"), Down("Shot speed", "-15%") };
    }

    /// <summary>
    /// Homing comes from the VanillaEffects.Homing entry in BorrowedEffects, not from
    /// ApplyTemplate, which only recolours the projectiles; this card does not override Set.
    /// </summary>
    public class SpoonBender : IsaacCard
    {
        public override string Title => "Spoon Bender";
        public override string Quote => "Psychic shot";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.MagicPink;
        public override int IsaacId => 3;
        public override string FallbackArt => "spoon";
        public override string[] BorrowedEffects => new[] { VanillaEffects.Homing };
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            gun.projectileColor = new Color(0.75f, 0.35f, 1f, 1f); // purple
        }
        public override CardInfoStat[] StatLines => new[] { Up("Homing", "Yes") };
    }

    public class RubberCement : IsaacCard
    {
        public override string Title => "Rubber Cement";
        public override string Quote => "Bouncing tears";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.ColdBlue;
        public override int IsaacId => 221;
        public override string FallbackArt => "tear";
        /// <summary>
        /// reflects is a flat count rather than a factor, so 3 is shown directly as +3 bounces.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.reflects = 3; }
        public override CardInfoStat[] StatLines => new[] { Up("Bounces", "+3") };
    }

    public class OuijaBoard : IsaacCard
    {
        public override string Title => "Ouija Board";
        public override string Quote => "Spectral tears";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.ColdBlue;
        public override int IsaacId => 115;
        public override string FallbackArt => "ghost";
        /// <summary>
        /// ignoreWalls is a plain switch, so the stat line describes it in words instead of a
        /// number.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.ignoreWalls = true; }
        public override CardInfoStat[] StatLines => new[] { Up("Spectral shots", "Through walls") };
    }

    /// <summary>
    /// Identified by IsaacTrinketId rather than IsaacId. cos 1 gives the wavy path its stat line
    /// names, and attackSpeed 0.9 is shown as +10%.
    /// </summary>
    public class WiggleWorm : IsaacCard
    {
        public override string Title => "Wiggle Worm";
        public override string Quote => "Wiggle tears";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.ColdBlue;
        public override int IsaacTrinketId => 10;
        public override string FallbackArt => "tear";
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            gun.cos = 1f; gun.attackSpeed = 0.9f;
        }
        public override CardInfoStat[] StatLines => new[] { Up("Wavy shots", "Yes"), Up("Attack speed", "+10%") };
    }

    public class LumpOfCoal : IsaacCard
    {
        public override string Title => "A Lump of Coal";
        public override string Quote => "My xmas present";
        public override string Effect => "Shots deal double damage after travelling a distance.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override int IsaacId => 132;
        public override string FallbackArt => "tear";
        /// <summary>
        /// damageAfterDistanceMultiplier 2 makes the long-range part of a shot's damage double,
        /// which is what the Effect text and the x2 line describe.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.damageAfterDistanceMultiplier = 2f; }
        public override CardInfoStat[] StatLines => new[] { Up("Long-range damage", "x2") };
    }

    public class Proptosis : IsaacCard
    {
        public override string Title => "Proptosis";
        public override string Quote => "Short range mega tears";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override int IsaacId => 261;
        public override string FallbackArt => "eye";
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            // Damage 2.20 is shown as +120%.
            gun.damage = 2.20f;
            // This uses the same distance field as A Lump of Coal but with a value below 1: 0.35
            // is reported as -65%, so shots hit hardest at short range.
            gun.damageAfterDistanceMultiplier = 0.35f;
        }
        public override CardInfoStat[] StatLines => new[] { Up("Damage", "+120%"), Down("Long-range damage", "-65%") };
    }

    public class Ipecac : IsaacCard
    {
        public override string Title => "Ipecac";
        public override string Quote => "Explosive shots";
        public override string Effect => "Lobbed, poisonous shots that explode.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.PoisonGreen;
        public override int IsaacId => 149;
        public override string FallbackArt => "bottle";
        /// <summary>
        /// Explosion and poison come from these two borrowed effects; ApplyTemplate only shapes the
        /// lobbed shot and its damage.
        /// </summary>
        public override string[] BorrowedEffects => new[] { VanillaEffects.Explosive, VanillaEffects.Poison };
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            // Heavy and slow but hits hard; explosives deal their own damage,
            // so base damage only modestly rises.
            gun.damage = 1.40f;
            // attackSpeed 2.0 is reported as -100%, the share above 1 read as slower firing, just
            // as 1.45 on Mutant Spider is shown as -45%.
            gun.attackSpeed = 2.0f;
            gun.gravity = 2.5f;             // tears fly with an arc
            // projectileSpeed 0.8 further slows the shots and, with the higher gravity, shapes the
            // lob; it gets no stat line of its own.
            gun.projectileSpeed = 0.8f;
            gun.projectileColor = new Color(0.45f, 0.85f, 0.2f, 1f); // toxic green
        }
        public override CardInfoStat[] StatLines => new[] {
            Up("Explosive + poison", "Yes"),
            Up("Damage", "+40%"),
            Down("Attack speed", "-100%"),
            Down("Shot arc", "Lobbed")
        };
    }

    public class Technology : IsaacCard
    {
        public override string Title => "Technology";
        public override string Quote => "Laser tears";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override int IsaacId => 68;
        public override string FallbackArt => "tech";
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            // projectileSpeed 2.5 is shown as +150%, and gravity 0 on the next line is what the
            // Bullet drop: None line reports.
            gun.projectileSpeed = 2.5f;
            gun.gravity = 0f;
            gun.damage = 0.9f;
            gun.projectileColor = new Color(1f, 0.15f, 0.15f, 1f); // laser tear red
        }
        public override CardInfoStat[] StatLines => new[] { Up("Shot speed", "+150%"), Up("Bullet drop", "None"), Down("Damage", "-10%") };
    }

    public class MutantSpider : IsaacCard
    {
        public override string Title => "Mutant Spider";
        public override string Quote => "Quad shot";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override int IsaacId => 153;
        public override string FallbackArt => "spider";
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            // numberOfProjectiles 3 is shown as +3 bullets, spread 0.15 fans them apart, and
            // attackSpeed 1.45 is the -45% cost.
            gun.numberOfProjectiles = 3; gun.spread = 0.15f; gun.attackSpeed = 1.45f;
        }
        public override CardInfoStat[] StatLines => new[] { Up("Bullets", "+3"), Down("Attack speed", "-45%") };
    }

    public class TwentyTwenty : IsaacCard
    {
        public override string Title => "20/20";
        public override string Quote => "Double shot";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override int IsaacId => 245;
        public override string FallbackArt => "glasses";
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) {
            // Adds one projectile with a narrow 0.05 spread and evenSpread 1; no damage value is
            // written, which is what the Damage penalty: None line states.
            gun.numberOfProjectiles = 1; gun.spread = 0.05f; gun.evenSpread = 1f;
        }
        public override CardInfoStat[] StatLines => new[] { Up("Bullets", "+1"), Up("Damage penalty", "None") };
    }

    public class SpiderBite : IsaacCard
    {
        public override string Title => "Spider Bite";
        public override string Quote => "Slow effect";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.ColdBlue;
        public override int IsaacId => 89;
        public override string FallbackArt => "spider";
        /// <summary>
        /// slow 0.4 is set on the shots, but the stat line only says slowing is on, not how strong
        /// it is.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.slow = 0.4f; }
        public override CardInfoStat[] StatLines => new[] { Up("Slowing shots", "Yes") };
    }

    /// <summary>
    /// Overrides no ApplyTemplate, so apart from display data, its only effect is the poison named
    /// in BorrowedEffects.
    /// </summary>
    public class TheCommonCold : IsaacCard
    {
        public override string Title => "The Common Cold";
        public override string Quote => "Poison touch";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.PoisonGreen;
        public override int IsaacId => 103;
        public override string FallbackArt => "poison";
        public override string[] BorrowedEffects => new[] { VanillaEffects.Poison };
        public override CardInfoStat[] StatLines => new[] { Up("Poison shots", "Yes") };
    }

    public class CricketsHead : IsaacCard
    {
        public override string Title => "Cricket's Head";
        public override string Quote => "DMG up";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override int IsaacId => 4;
        public override string FallbackArt => "cat";
        /// <summary>
        /// Damage 1.50 is a factor shown as +50%, the only stat this card changes.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.damage = 1.50f; }
        public override CardInfoStat[] StatLines => new[] { Up("Damage", "+50%") };
    }

    public class WireCoatHanger : IsaacCard
    {
        public override string Title => "Wire Coat Hanger";
        public override string Quote => "Tears up";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override int IsaacId => 32;
        public override string FallbackArt => "hanger";
        /// <summary>
        /// attackSpeed 0.70 is shown as +30%, the lowest attackSpeed factor written in this file
        /// and so the biggest fire-rate gain.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.attackSpeed = 0.70f; }
        public override CardInfoStat[] StatLines => new[] { Up("Attack speed", "+30%") };
    }
}
