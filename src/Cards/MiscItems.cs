/*
 * Defines utility item cards: block-related items first, then rage, familiar and life steal, the
 * Spun needle set and the Guppy set. Each card works in one of three ways. Some set fixed values
 * in ApplyTemplate, some use an OnPicked hook that changes the picking player's live objects, and
 * some supply card text only. Tammy's Head, Brother Bobby and Guppy's Head share the same OnPicked
 * body: it finds or attaches an IsaacPlayerState component on the player and calls EnsureGuns on
 * it. Experimental Treatment rolls seeded random multipliers at pick time, in the same way as the
 * Eden character.
 */
using UnityEngine;
using RepentanceCards.Core;
using UnboundLib;

namespace RepentanceCards.Cards
{
    public class TammysHead : IsaacCard
    {
        public override string Title { get; } = "Tammy's Head";
        public override string Quote { get; } = "Reusable tear burst";
        public override string Effect { get; } = "Blocking fires a ring of tears in every direction.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override int IsaacId => 38;
        public override string FallbackArt => "cat";
        public override void OnPicked(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // GetOrAddComponent returns the player's existing IsaacPlayerState when there is one.
            // Picking several of these cards therefore leaves a single component per player, and
            // EnsureGuns runs again on every pick.
            player.gameObject.GetOrAddComponent<IsaacPlayerState>().EnsureGuns();
        }
        /// <summary>
        /// The "10 tears" figure is card text only; this class sets no tear count.
        /// </summary>
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Tear ring on block", "10 tears") };
    }

    public class YumHeart : IsaacCard
    {
        public override string Title { get; } = "Yum Heart";
        public override string Quote { get; } = "Reusable regeneration";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override int IsaacId => 45;
        public override string FallbackArt => "heart";
        /// <summary>
        /// The 35 is the amount that the "Heal on block" line shows as "+35 HP".
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { block.healing = 35f; }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Heal on block", "+35 HP") };
    }

    public class NineVolt : IsaacCard
    {
        public override string Title { get; } = "9 Volt";
        public override string Quote { get; } = "Quicker charge";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override int IsaacId => 116;
        public override string FallbackArt => "battery";
        /// <summary>
        /// The 0.7 multiplier is displayed as "-30%" block cooldown. Ceremonial Robes writes 0.85
        /// to the same field.
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { block.cdMultiplier = 0.7f; }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Block cooldown", "-30%") };
    }

    // ---- blood / rage ----
    public class BloodyLust : IsaacCard
    {
        public override string Title { get; } = "Bloody Lust";
        public override string Quote { get; } = "Rage up";
        public override string Effect { get; } = "Each hit you take this battle: +15% damage (up to 6 times).";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override int IsaacId => 157;
        public override string FallbackArt => "blood";
        /// <summary>
        /// This class sets no stats and has no pick hook. The "+15%" per hit and the cap of six
        /// hits are stated in its Effect text and stat line.
        /// </summary>
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Damage per hit taken", "+15%") };
    }

    // ---- familiar / life steal ----
    public class BrotherBobby : IsaacCard
    {
        public override string Title { get; } = "Brother Bobby";
        public override string Quote { get; } = "Friends 'till the end";
        public override string Effect { get; } = "A familiar follows you and shoots at enemies.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override int IsaacId => 8;
        public override string FallbackArt => "bobby";
        public override void OnPicked(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The body is the same as in Tammy's Head and Guppy's Head. Lilith's starting list
            // names this card's title twice.
            player.gameObject.GetOrAddComponent<IsaacPlayerState>().EnsureGuns();
        }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Familiar", "Brother Bobby") };
    }

    public class CharmOfTheVampire : IsaacCard
    {
        public override string Title { get; } = "Charm of the Vampire";
        public override string Quote { get; } = "Kills heal";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override int IsaacId => 62;
        public override string FallbackArt => "blood";
        /// <summary>
        /// A life steal of 0.4 appears on the card as "+40%".
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { stats.lifeSteal = 0.4f; }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Life steal", "+40%") };
    }

    // ---- Spun (needle) ----
    public class RoidRage : IsaacCard
    {
        public override string Title { get; } = "Roid Rage";
        public override string Quote { get; } = "Speed and range up";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override int IsaacId => 14;
        public override string FallbackArt => "syringe";
        public override IsaacSet Set => IsaacSet.Spun;
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The range gain comes from a lower bullet gravity of 0.6, which StatLines shows only
            // as "Range Up". Synthoil uses the same value.
            stats.movementSpeed = 1.25f; gun.gravity = 0.6f;
        }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Move speed", "+25%"), IsaacCard.Up("Range", "Up") };
    }

    public class Synthoil : IsaacCard
    {
        public override string Title { get; } = "Synthoil";
        public override string Quote { get; } = "DMG + range up";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override int IsaacId => 345;
        public override string FallbackArt => "syringe";
        public override IsaacSet Set => IsaacSet.Spun;
        /// <summary>
        /// Combines the Roid Rage range value with damage 1.35, shown as "+35%".
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.damage = 1.35f; gun.gravity = 0.6f; }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Damage", "+35%"), IsaacCard.Up("Range", "Up") };
    }

    public class ExperimentalTreatment : IsaacCard
    {
        public override string Title { get; } = "Experimental Treatment";
        public override string Quote { get; } = "All stats up?";
        public override string Effect { get; } = "Randomly changes all your stats (mostly up).";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override int IsaacId => 240;
        public override string FallbackArt => "syringe";
        public override IsaacSet Set => IsaacSet.Spun;
        public override void OnPicked(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The seed mixes the player ID with the number of cards the player already holds, so a
            // second pick of this card rolls differently from the first. For player 2 holding 3
            // cards: 2*7919 + 3*104729 + 1337 = 331362.
            int seed = player.playerID * 7919 + data.currentCards.Count * 104729 + 1337;
            var rng = new System.Random(seed);
            // Uses the same mapping as Eden: a draw d gives min + d*(max-min). For example, d =
            // 0.25 in R(0.8f, 1.45f) gives 0.9625.
            float R(float min, float max) => min + (float)rng.NextDouble() * (max - min);
            // Five draws are made in a fixed order, and every range leans toward the helpful side,
            // which for attack speed means below 1. Because each line uses *=, the factors
            // compound with whatever values the player already has.
            gun.damage *= R(0.8f, 1.45f);
            gun.attackSpeed *= R(0.7f, 1.2f);      // lower attack speed => faster shooting
            gun.projectileSpeed *= R(0.8f, 1.35f);
            characterStats.movementSpeed *= R(0.85f, 1.3f);
            // Max health is changed directly on the live CharacterData rather than through a stat
            // template.
            data.maxHealth *= R(0.8f, 1.45f);
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Damage", "???"), IsaacCard.Up("Attack speed", "???"),
            IsaacCard.Up("Shot speed", "???"), IsaacCard.Up("Move speed", "???"), IsaacCard.Up("Health", "???")
        };
    }

    public class Adrenaline : IsaacCard
    {
        public override string Title { get; } = "Adrenaline";
        public override string Quote { get; } = "Panic = power";
        public override string Effect { get; } = "The lower your health, the more damage you deal (up to +100%).";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override int IsaacId => 493;
        public override string FallbackArt => "syringe";
        public override IsaacSet Set => IsaacSet.Spun;
        /// <summary>
        /// Like Bloody Lust, this class changes no stats itself. The health-scaled bonus of up to
        /// "+100%" is described by the Effect text and the stat line.
        /// </summary>
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Damage when hurt", "Up to +100%") };
    }

    public class Euthanasia : IsaacCard
    {
        public override string Title { get; } = "Euthanasia";
        public override string Quote { get; } = "Needle shot";
        public override string Effect { get; } = "Every hit also deals 12% of the target's max health.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override int IsaacId => 496;
        public override string FallbackArt => "syringe";
        public override IsaacSet Set => IsaacSet.Spun;
        /// <summary>
        /// A percentageDamage of 0.12 is the "12% of the target's max health" from the Effect text,
        /// shown as "+12%".
        /// </summary>
        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { gun.percentageDamage = 0.12f; }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Max-HP damage", "+12%") };
    }

    // ---- Guppy blue flies ----
    public class GuppysHead : IsaacCard
    {
        public override string Title { get; } = "Guppy's Head";
        public override string Quote { get; } = "Reusable fly hive";
        public override string Effect { get; } = "Blocking releases homing blue flies.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.MagicPink;
        public override int IsaacId => 145;
        public override string FallbackArt => "guppy";
        public override IsaacSet Set => IsaacSet.Guppy;
        public override void OnPicked(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This hook is identical to the Tammy's Head and Brother Bobby hooks. The count of 3
            // flies on the stat line is not a value set here.
            player.gameObject.GetOrAddComponent<IsaacPlayerState>().EnsureGuns();
        }
        public override CardInfoStat[] StatLines => new[] { IsaacCard.Up("Blue flies on block", "3") };
    }
}
