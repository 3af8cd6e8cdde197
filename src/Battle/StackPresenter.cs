/*
 * Shows the top entries of a card stack in a fixed set of slots, slot 0 being the top, and plays
 * the take animation on the top card.
 */
using MELROREN.Battle.Card;
using MELROREN.Model;
using UnityEngine;

namespace MELROREN.Battle
{
    public class StackPresenter : MonoBehaviour
    {
        public struct StackEntry
        {
            public PlayerCard card;
            public Texture frontTexture;
        }

        [SerializeField] 
        private StackCardSlot[] cardPresenters;

        public StackCardSlot TopSlot
        {
            get
            {
                if (cardPresenters.Length == 0)
                {
                    return null;
                }

                return cardPresenters[0];
            }
        }

        /// <summary>
        /// Fills slots in order; with 5 entries and 3 slots, entries 3 and 4 are dropped, and with
        /// 1 entry slots 1 and 2 are hidden. cardIndex carries over into the hiding loop.
        /// </summary>
        public void SetData(StackEntry[] cards)
        {
            var cardIndex = 0;
            for (; cardIndex < cards.Length; cardIndex++)
            {
                if (cardIndex >= cardPresenters.Length)
                {
                    break;
                }
                
                var cardSlot = cardPresenters[cardIndex];
                cardSlot.gameObject.SetActive(true);
                
                cardSlot.Card.SetData(cards[cardIndex].card, cards[cardIndex].frontTexture);
            }
            
            // Hide rest of the card presenters.
            for (; cardIndex < cardPresenters.Length; cardIndex++)
            {
                cardPresenters[cardIndex].gameObject.SetActive(false);
            }
        }

        public void PlayTakeCardAnimation()
        {
            // Skips when there are no slots or slot 0 is hidden, as after an empty SetData.
            if (TopSlot != null && TopSlot.gameObject.activeInHierarchy)
            {
                TopSlot.Card.PlayTakeCardAnimation();
            }
        }
    }
}
