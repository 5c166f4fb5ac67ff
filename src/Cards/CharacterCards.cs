/*
 * Defines five playable character cards, each a CharacterCard subclass that supplies display text,
 * theme, portrait and sprite sheet names, and stat changes. Most characters set fixed values in
 * ApplyTemplate, and their StatLines restate those values as percentages on the card face, so a
 * health of 0.85 appears as -15%. Eden instead overrides OnCharacterChosen to multiply the
 * player's live gun, movement and health values by seeded random factors, and it asks for one
 * random item. The Lost and Lilith list starting items by name, and Lilith's list holds the
 * Brother Bobby title twice.
 */
using RepentanceCards.Core;
using UnityEngine;

namespace RepentanceCards.Cards
{
    // ---------- LAZARUS ----------
    public class LazarusCharacter : CharacterCard
    {
        public override string Title { get; } = "Lazarus";
        public override string Quote { get; } = "Rises again";
        public override CardThemeColor.CardThemeColorType Theme { get; } = CardThemeColor.CardThemeColorType.TechWhite;
        public override string Portrait { get; } = "lazarus";
        public override string SkinSheet { get; } = "character_009_lazarus.png";
        public override string CostumeSheet { get; } = "character_009_lazarushair.png";

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // A respawn count of 1 is the "+1 extra life" line, and the 0.85 health is the "-15%"
            // line.
            stats.respawns = 1;
            stats.health = 0.85f;
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Extra life", "+1"),
            IsaacCard.Down("Health", "-15%")
        };
    }

    // ---------- EDEN ----------
    public class EdenCharacter : CharacterCard
    {
        public override string Title { get; } = "Eden";
        public override string Quote { get; } = "Random everything";
        public override string Effect { get; } = "Random stats and a random Isaac item.";
        public override CardThemeColor.CardThemeColorType Theme { get; } = CardThemeColor.CardThemeColorType.NatureBrown;
        public override string Portrait { get; } = "eden";
        public override string SkinSheet { get; } = "character_009_eden.png";
        public override string CostumeSheet { get; } = "character_009_edenhair1.png";
        /// <summary>
        /// This value is paired with the "Random item +1" stat line; the item itself is not chosen
        /// in this class.
        /// </summary>
        public override int RandomItems => 1;

        protected override void OnCharacterChosen(Player player, Gun gun, CharacterData data, CharacterStatModifiers stats)
        {
            // deterministic-ish random per player
            var rng = new System.Random(player.playerID * 4099 + 2333);
            // Maps NextDouble's [0, 1) onto [min, max), so a draw of 0.5 in R(0.8f, 1.4f) gives
            // 1.1. Each call takes the next value from the same sequence.
            float R(float min, float max) => min + (float)rng.NextDouble() * (max - min);
            // The five rolls are drawn in this fixed order, so reordering or inserting a line
            // changes which factor each stat gets for the same seed. Every line uses *=, which
            // scales the current values rather than replacing them.
            gun.damage *= R(0.8f, 1.4f);
            gun.attackSpeed *= R(0.75f, 1.25f);
            gun.projectileSpeed *= R(0.8f, 1.3f);
            stats.movementSpeed *= R(0.85f, 1.25f);
            data.maxHealth *= R(0.75f, 1.35f);
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Stats", "???"),
            IsaacCard.Up("Random item", "+1")
        };
    }

    // ---------- THE LOST ----------
    public class TheLostCharacter : CharacterCard
    {
        public override string Title { get; } = "The Lost";
        public override string Quote { get; } = "One hit and you're dead";
        public override string Effect { get; } = "Flies, shoots through walls, Holy Mantle every battle.";
        public override CardThemeColor.CardThemeColorType Theme { get; } = CardThemeColor.CardThemeColorType.TechWhite;
        public override string Portrait { get; } = "thelost";
        public override string SkinSheet { get; } = "character_012_thelost.png";
        public override string[] StartingItems => new[] { "Holy Mantle" };

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The 0.25 is the value behind the "-75%" health line.
            stats.health = 0.25f;       // very fragile
            stats.gravity = 0.3f;        // inhumanly low gravity / flight-like
            // Three jumps combined with gravity 0.3 make up the flight part of the Effect text.
            // Lord of the Pit and Spirit of the Night use the same pair of values.
            stats.numberOfJumps = 3;
            gun.ignoreWalls = true;      // "shots go through walls"
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Flight + spectral", "Yes"),
            IsaacCard.Down("Health", "-75%")
        };
    }

    // ---------- LILITH ----------
    public class LilithCharacter : CharacterCard
    {
        public override string Title { get; } = "Lilith";
        public override string Quote { get; } = "Her familiars fight for her";
        public override CardThemeColor.CardThemeColorType Theme { get; } = CardThemeColor.CardThemeColorType.EvilPurple;
        public override string Portrait { get; } = "lilith";
        public override string SkinSheet { get; } = "character_014_lilith.png";
        public override string CostumeSheet { get; } = "character_014_lilithhair.png";
        public override string[] StartingItems => new[] { "Brother Bobby", "Brother Bobby" };

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The 0.85 damage and 0.9 health are shown as "-15%" and "-10%" on the card.
            gun.damage = 0.85f;
            stats.health = 0.9f;
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Familiar fire rate", "x2"),
            IsaacCard.Down("Damage", "-15%"),
            IsaacCard.Down("Health", "-10%")
        };
    }

    // ---------- KEEPER ----------
    public class KeeperCharacter : CharacterCard
    {
        public override string Title { get; } = "Keeper";
        public override string Quote { get; } = "Triple shot, low health";
        public override CardThemeColor.CardThemeColorType Theme { get; } = CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string Portrait { get; } = "keeper";
        public override string SkinSheet { get; } = "character_015_keeper.png";
        public override string CostumeSheet { get; } = "character_015_keepernoose.png";

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The 2 is what the "Bullets +2" line shows, and the 0.12 spread keeps those shots
            // from overlapping.
            gun.numberOfProjectiles = 2;       // triple shot
            gun.spread = 0.12f;
            // Attack speed 1.25 is shown as "-25%" because a higher value means slower firing. The
            // 0.65 health is shown as "-35%".
            gun.attackSpeed = 1.25f;           // slower rate of fire
            stats.health = 0.65f;
        }
        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Bullets", "+2"),
            IsaacCard.Down("Attack speed", "-25%"),
            IsaacCard.Down("Health", "-35%")
        };
    }
}
