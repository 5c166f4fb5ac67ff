using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace RepentanceCards.Core
{
    /// <summary>
    /// Base of every card of this mod. A card gives its text, stats and art here; the built card's face,
    /// its template (ApplyTemplate, borrowed vanilla effects) and the pick hook (OnPicked) come from them.
    /// </summary>
    public abstract class IsaacCard : CustomCard
    {
        public abstract string Title { get; }
        public abstract string Quote { get; }
        /// <summary>Null means the card has no effect line.</summary>
        public virtual string Effect => null;
        public abstract CardInfo.Rarity CardRarity { get; }
        public abstract CardThemeColor.CardThemeColorType Theme { get; }
        /// <summary>Isaac's collectible and trinket ids of the card's art; 0 = none.</summary>
        public virtual int IsaacId => 0;
        public virtual int IsaacTrinketId => 0;
        /// <summary>The bundled icon used when Isaac has no sprite for the card.</summary>
        public abstract string FallbackArt { get; }
        /// <summary>A file under Isaac's gfx folder used as the art, or null.</summary>
        public virtual string IsaacArtPath => null;
        public virtual IsaacSet Set => IsaacSet.None;
        /// <summary>Vanilla effect keys (VanillaEffects.Homing, …) carried onto the card's template gun.</summary>
        public virtual string[] BorrowedEffects => null;
        /// <summary>A hidden card is never drawn in a pick.</summary>
        public virtual bool Hidden => false;
        public abstract CardInfoStat[] StatLines { get; }

        /// <summary>Sets the card's template values; the game applies them to the player who picks it.</summary>
        public virtual void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block) { }

        /// <summary>Runs when the card is added to a player.</summary>
        public virtual void OnPicked(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        public static CardInfoStat Up(string stat, string amount) => new CardInfoStat { positive = true, stat = stat, amount = amount };
        public static CardInfoStat Down(string stat, string amount) => new CardInfoStat { positive = false, stat = stat, amount = amount };
        /// <summary>The health cost of a devil item, amount as given ("-20%").</summary>
        public static CardInfoStat DevilDeal(string amount) => Down("Health", amount);

        protected override string GetTitle() => Title;
        protected override CardInfo.Rarity GetRarity() => CardRarity;
        protected override CardInfoStat[] GetStats() => StatLines;
        protected override CardThemeColor.CardThemeColorType GetTheme() => Theme;
        protected override GameObject GetCardArt() => ArtManager.GetArtTemplate(this);
        protected override string GetModName() => RepentancePlugin.ModInitials;

        /// <summary>The quote, the effect when there is one, and the label of the card's set.</summary>
        protected override string GetDescription()
        {
            string desc = "\"" + Quote + "\"";
            if (!string.IsNullOrEmpty(Effect)) desc += "\n" + Effect;
            if (Set != IsaacSet.None) desc += "\n<size=75%>" + Transformations.SetLabel(Set) + "</size>";
            return desc;
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            ApplyTemplate(gun, statModifiers, block);
            string[] borrowed = BorrowedEffects;
            if (borrowed != null && borrowed.Length > 0) VanillaEffects.Borrow(gun, borrowed, Title);
            if (Hidden) ModdingUtils.Utils.Cards.instance.AddHiddenCard(cardInfo);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            OnPicked(player, gun, gunAmmo, data, health, gravity, block, characterStats);
            player.gameObject.GetOrAddComponent<IsaacPlayerState>().MarkDirty();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.GetOrAddComponent<IsaacPlayerState>().MarkDirty();
        }
    }
}
