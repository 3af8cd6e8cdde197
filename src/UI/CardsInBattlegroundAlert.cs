/*
 * Shows every card available on a given battleground: cards unlocked at territory 1 plus those
 * unlocked at the requested territory. Presenters are kept between calls and reused, with surplus
 * ones destroyed and missing ones created, so repeated SetData calls only add or remove the
 * instances they need to.
 */
using System.Collections.Generic;
using IXBERO.AlertSystem;
using IXBERO.Core.Utilities;
using IXBERO.Localization;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class CardsInBattlegroundAlert : Alert
    {
        [SerializeField]
        private UICardPresenter cardPrefab = null;

        [SerializeField]
        private Transform cardsParent = null;

        [SerializeField]
        private Text title = null;

        [SerializeField]
        private ScrollRect scrollRect = null;

        private List<UICardPresenter> _cardPresenters = new List<UICardPresenter>();

        public void SetData(int territoryNumber)
        {
            TextLocalizer.SetOriginalText(title, CalrofenLocalizations.GetBattlegroundName(territoryNumber));
            // Territory 1 cards are always included, so asking for territory 1 itself yields just
            // its own cards.
            List<CardProperties> unlockedCards = CardProperties.AllCardProperties.Where(x => x.UnlockTerritory == 1 || x.UnlockTerritory == territoryNumber);
            unlockedCards.Sort(
                delegate(CardProperties lhs, CardProperties rhs)
                {
                    // Starts at 0 so the first key always runs; later keys only break ties.
                    int compareValue = 0;
                    if (compareValue == 0)
                    {
                        // Negated to sort by unlock territory descending: for territory 3, cards
                        // unlocked at 3 come before those unlocked at 1, and BaseKey orders cards
                        // ascending within each group.
                        compareValue = lhs.UnlockTerritory.CompareTo(rhs.UnlockTerritory) * -1;
                    }
                    if (compareValue == 0)
                    {
                        compareValue = lhs.BaseKey.CompareTo(rhs.BaseKey);
                    }
                    return compareValue;
                });
            int cardCount = unlockedCards.Count;
            // Walks from the end so RemoveAt never shifts an index still to be visited.
            for (int i = _cardPresenters.Count - 1; i >= cardCount; i--)
            {
                Destroy(_cardPresenters[i].gameObject);
                _cardPresenters.RemoveAt(i);
            }
            for (int i = 0; i < cardCount; i++)
            {
                if (i >= _cardPresenters.Count)
                {
                    GameObject cardObject = Instantiate(cardPrefab.gameObject);
                    _cardPresenters.Add(cardObject.GetComponent<UICardPresenter>());
                    cardObject.transform.SetParent(cardsParent, false);
                }
                // Each card is wrapped in a new PlayerCard built from its properties, not taken
                // from the player's collection.
                _cardPresenters[i].SetCard(new PlayerCard(unlockedCards[i]));
            }
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }
}
