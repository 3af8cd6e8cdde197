/*
 * Fills a scrollable list with one presenter per player card, padded with placeholder objects up
 * to a minimum count, and sets the title to the player name. Each SetData call destroys all
 * objects from the previous call before building new ones, so the tracked list only holds the
 * current set.
 */
using System.Collections.Generic;
using GameSparks.Core;
using IXBERO.AlertSystem;
using MELROREN.GameSparks;
using MELROREN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class CardsAlert : Alert
    {
        [SerializeField]
        private UICardPresenter cardPrefab = null;

        [SerializeField]
        private GameObject unknownCardPrefab = null;

        [SerializeField]
        private Transform cardsParent = null;

        [SerializeField]
        private ScrollRect scrollRect = null;

        [SerializeField]
        private Text title = null;

        private List<GameObject> _cardObjects = new List<GameObject>();

        public void SetData(string playerName, List<PlayerCard> cards, int minimalCards = 0)
        {
            // A null card list counts as zero cards; e.g. 3 cards with minimalCards 5 gives 5
            // slots, the last 2 being unknown-card placeholders.
            int maximumCardCount = Mathf.Max(cards != null ? cards.Count : 0, minimalCards);
            for (int i = _cardObjects.Count - 1; i >= 0; i--)
            {
                Destroy(_cardObjects[i]);
            }
            _cardObjects.Clear();
            for (var i = 0; i < maximumCardCount; i++)
            {
                if (cards != null && i < cards.Count)
                {
                    GameObject card = Instantiate(cardPrefab.gameObject);
                    _cardObjects.Add(card);
                    card.transform.SetParent(cardsParent, false);
                    // Index i matches the object just added, because the list was cleared and each
                    // iteration appends exactly one object.
                    UICardPresenter presenter = _cardObjects[i].GetComponent<UICardPresenter>();
                    if (presenter == null)
                    {
                        Debug.LogError("[CardsAlert] UICardPresenter component is missing on card prefab.");
                        // The object stays in the list and in the layout, only without card data.
                        continue;
                    }
                    presenter.SetCard(cards[i]);
                }
                else
                {
                    GameObject card = Instantiate(unknownCardPrefab);
                    _cardObjects.Add(card);
                    card.transform.SetParent(cardsParent, false);
                }
            }
            // 1 is the top of the vertical scroll range, so each refill starts scrolled to the
            // top.
            scrollRect.verticalNormalizedPosition = 1f;
            title.text = playerName;
        }
    }
}
