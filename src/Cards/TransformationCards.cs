/*
 * Defines transformation cards, one for each IsaacSet value they name through TransformsFrom. The
 * abstract TransformationCard sets Hidden and Rare rarity for every subclass. Each subclass adds
 * display text, ApplyTemplate values and matching stat lines. Only the Guppy form also acts on
 * pick-up, by attaching per-player state. The flying forms all use gravity 0.4, shown as -60%.
 */
using RepentanceCards.Core;
using UnityEngine;
using UnboundLib;

namespace RepentanceCards.Cards
{
    /// <summary>
    /// Subclasses inherit Hidden and Rare from here without overriding them, and must supply
    /// TransformsFrom.
    /// </summary>
    public abstract class TransformationCard : IsaacCard
    {
        /// <summary>
        /// Names the IsaacSet shared by the regular cards this transformation corresponds to, such
        /// as IsaacSet.Guppy on the four Guppy cards.
        /// </summary>
        public abstract IsaacSet TransformsFrom { get; }

        public override bool Hidden => true;
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
    }
    /// <summary>
    /// Gives flight-like movement through lower gravity and three jumps, one more than the Seraphim
    /// and Leviathan forms, and is the only transformation here that overrides OnPicked.
    /// </summary>
    public class GuppyTransformation : TransformationCard
    {
        public override string Title => "Guppy";
        public override string Quote => "Transformation";
        public override string Effect => "Flight. Every hit you land summons a blue fly.";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.MagicPink;
        public override string FallbackArt => "t_guppy";
        public override IsaacSet TransformsFrom => IsaacSet.Guppy;

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.gravity = 0.4f;
            stats.numberOfJumps = 3;   // flight-ish mobility
        }

        /// <summary>
        /// GetOrAddComponent returns the IsaacPlayerState already on the player object if there is
        /// one, so picking the card again reuses that instance before EnsureGuns is called on it.
        /// </summary>
        public override void OnPicked(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Arm the per-player transformation state.
            player.gameObject.GetOrAddComponent<IsaacPlayerState>().EnsureGuns();
        }

        public override CardInfoStat[] StatLines => new CardInfoStat[] {
            Up("Blue fly per hit", "Yes"),
            Up("Gravity", "-60%"),
            Up("Jumps", "+3")
        };
    }
    /// <summary>
    /// Shares gravity 0.4, two jumps and health 1.30 with Leviathan, but raises attack speed
    /// instead of damage.
    /// </summary>
    public class SeraphimTransformation : TransformationCard
    {
        public override string Title => "Seraphim";
        public override string Quote => "Transformation";
        public override string Effect => "Angelic flight and a blessing of health.";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override string FallbackArt => "t_seraphim";
        public override IsaacSet TransformsFrom => IsaacSet.Seraphim;

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.gravity = 0.4f;
            stats.numberOfJumps = 2;
            stats.health = 1.30f;          // +30% health
            gun.attackSpeed = 0.85f;       // +15% tears
        }

        public override CardInfoStat[] StatLines => new CardInfoStat[] {
            Up("Health", "+30%"),
            Up("Attack speed", "+15%"),
            Up("Gravity", "-60%"),
            Up("Jumps", "+2")
        };
    }
    /// <summary>
    /// Leviathan mirrors Seraphim's flight and health values; the difference is the damage factor
    /// of 1.15 in place of faster fire.
    /// </summary>
    public class LeviathanTransformation : TransformationCard
    {
        public override string Title => "Leviathan";
        public override string Quote => "Transformation";
        public override string Effect => "Demonic flight and black-heart vigor.";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string FallbackArt => "t_leviathan";
        public override IsaacSet TransformsFrom => IsaacSet.Leviathan;

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.gravity = 0.4f;
            stats.numberOfJumps = 2;
            stats.health = 1.30f;          // +30% health
            gun.damage = 1.15f;            // +15% tears damage
        }

        public override CardInfoStat[] StatLines => new CardInfoStat[] {
            Up("Health", "+30%"),
            Up("Damage", "+15%"),
            Up("Gravity", "-60%"),
            Up("Jumps", "+2")
        };
    }
    /// <summary>
    /// The only transformation here that leaves gravity and jumps alone; it raises damage, fire
    /// rate and movement speed instead.
    /// </summary>
    public class SpunTransformation : TransformationCard
    {
        public override string Title => "Spun";
        public override string Quote => "Transformation";
        public override string Effect => "Drugged up: faster and stronger.";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string FallbackArt => "t_spun";
        public override IsaacSet TransformsFrom => IsaacSet.Spun;

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = 1.30f;        // +30% tears damage
            gun.attackSpeed = 0.90f;   // +10% tears rate
            stats.movementSpeed = 1.15f; // +15% move speed
        }

        public override CardInfoStat[] StatLines => new CardInfoStat[] {
            Up("Damage", "+30%"),
            Up("Attack speed", "+10%"),
            Up("Move speed", "+15%")
        };
    }
}
