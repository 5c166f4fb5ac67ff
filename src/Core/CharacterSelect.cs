using ModdingUtils.Utils;
using RepentanceCards.Cards;

namespace RepentanceCards.Core
{
    /// <summary>
    /// Forces the card picker to stay open until each player has picked a character, then
    /// disables character picks entirely so they can never stack.
    /// </summary>
    internal static class CharacterSelect
    {
        public static bool Active;
        private static bool registered;

        public static void Register()
        {
            // Guards against adding the validation function more than once.
            if (registered) return;
            registered = true;
            ModdingUtils.Utils.Cards.instance.AddCardValidationFunction(Validate);
        }

        public static bool IsCharacter(CardInfo card)
        {
            return card != null && card.GetComponent<CharacterCard>() != null;
        }

        public static CharacterCard CharacterOf(Player player)
        {
            // Returns the first CharacterCard found. Null or missing data means no character.
            if (player == null || player.data == null || player.data.currentCards == null) return null;
            foreach (var c in player.data.currentCards)
            {
                if (c == null) continue;
                var ch = c.GetComponent<CharacterCard>();
                if (ch != null) return ch;
            }
            return null;
        }

        /// <summary>
        /// Config off: characters are never offered. Active with no character yet: only characters
        /// are offered. Otherwise characters are excluded.
        /// </summary>
        private static bool Validate(Player player, CardInfo card)
        {
            bool isChar = IsCharacter(card);
            if (!RepentancePlugin.CharacterSelectEnabled.Value) return !isChar;
            if (Active && CharacterOf(player) == null)
                return isChar;       // only character cards are pickable until one is chosen
            return !isChar;          // afterwards character cards are permanently locked out
        }
    }
}
