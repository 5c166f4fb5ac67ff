// Stand-in for ModdingUtils, the card utilities plug-in: every card built, adding a card to a player as the
// game does, and the card draw's validation functions and hidden cards.
using System;
using System.Collections.Generic;
using System.Linq;
using UnboundLib.Cards;

namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static readonly Cards instance = new Cards();
        public static readonly List<CardInfo> all = new List<CardInfo>();

        private readonly List<Func<Player, CardInfo, bool>> validationFunctions = new List<Func<Player, CardInfo, bool>>();
        private readonly List<CardInfo> hiddenCards = new List<CardInfo>();

        public void AddCardValidationFunction(Func<Player, CardInfo, bool> function) => validationFunctions.Add(function);

        public void AddHiddenCard(CardInfo card)
        {
            if (!hiddenCards.Contains(card)) hiddenCards.Add(card);
        }

        /// <summary>Whether the card draw may offer the card to the player.</summary>
        public bool PlayerIsAllowedCard(Player player, CardInfo card)
            => !hiddenCards.Contains(card) && validationFunctions.All(f => f(player, card));

        /// <summary>Adds the card, applies its template to the player and makes the card's add-card call.</summary>
        public void AddCardToPlayer(Player player, CardInfo card, bool reassign = false, string twoLetterCode = "",
            float forceDisplay = 0f, float forceDisplayDelay = 0f, bool addToCardBar = true)
        {
            var data = player.data;
            data.currentCards.Add(card);
            Console.WriteLine($"[card] player {player.playerID} gets {card.cardName}");
            var stats = card.GetComponent<ApplyCardStats>();
            if (stats != null) stats.ApplyTo(player);
            var custom = card.GetComponent<CustomCard>();
            var gun = data.weaponHandler.gun;
            if (custom != null)
                custom.OnAddCard(player, gun, gun.GetComponent<GunAmmo>(), data, data.healthHandler,
                    player.GetComponent<Gravity>(), data.block, data.stats);
        }
    }
}
