/*
 * Defines the Fun Guy transformation card for the FunGuy set. Its template sets health and
 * regeneration, and its stat lines show those two boosts.
 */
using RepentanceCards.Core;
using UnboundLib.Cards;
using UnityEngine;

namespace RepentanceCards.Cards
{
    public class FunGuyTransformation : TransformationCard
    {
        public override string Title => "Fun Guy";
        public override string Quote => "Transformation";
        public override string Effect => "A big mushroom heart that keeps regrowing.";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.NatureBrown;
        public override string FallbackArt => "t_funguy";

        public override IsaacSet TransformsFrom => IsaacSet.FunGuy;

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // 1.6 is shown as "+60%" and 3 as "+3 HP/s" in StatLines below. That text is not
            // derived from these values, so edit both together.
            stats.health = 1.6f;
            stats.regen = 3f;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            IsaacCard.Up("Health", "+60%"),
            IsaacCard.Up("Regeneration", "+3 HP/s")
        };
    }
}
