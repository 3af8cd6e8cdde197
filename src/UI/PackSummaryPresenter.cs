/*
 * Shows the end-of-pack summary. ShowSummary activates the panel, instantiates one
 * PackCardSummaryPresenter tile per effect, orders the tiles by rarity and keeps the continue
 * button disabled for 1.5 seconds. HideSummary deactivates the panel and destroys the tiles, so
 * the next ShowSummary starts from an empty parent.
 */
using System.Collections;
using System.Collections.Generic;
using MELROREN.CardPacks;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class PackSummaryPresenter : MonoBehaviour
    {
        private const float EnableContinueDelay = 1.5f;
        #region Class variables
        [SerializeField]
        private GameObject cardSummaryCardPrefab;
        [SerializeField]
        private Transform cardSummaryParent;
        [SerializeField]
        private Button continueButton;
        #endregion

        #region Class functions
        public void ShowSummary(List<ICardPackEffect> effects)
        {
            gameObject.SetActive(true);

            foreach (ICardPackEffect effect in effects)
            {
                GameObject instantiatedObject = Instantiate(cardSummaryCardPrefab);
                instantiatedObject.transform.SetParent(cardSummaryParent);
                // SetParent keeps world position by default, so the scale is reset afterwards to
                // undo any scaling from the parent.
                instantiatedObject.transform.localScale = Vector3.one;

                PackCardSummaryPresenter summary = instantiatedObject.GetComponent<PackCardSummaryPresenter>();
                summary.SetData(effect);
            }

            SortChildren();
            StartCoroutine(EnableContinueButton(EnableContinueDelay));
        }

        /// <summary>
        /// Selection sort over sibling order. Each pass finds the first child with the highest
        /// rarity from sortedIndex on and moves it to sortedIndex. The strict &gt; keeps the
        /// earliest of equal rarities, and moving rather than swapping keeps the others in their
        /// relative order. Rarities 0, 2, 1 become 2, 0, 1 after the first pass and 2, 1, 0 after
        /// the second.
        /// </summary>
        private void SortChildren()
        {
            // sort the cards by rarity, highest rarity first
            int highestRarityThreshold = -1;
            for (int sortedIndex = 0; sortedIndex < cardSummaryParent.childCount; ++sortedIndex)
            {
                int mostSuitableIndexForSorting = sortedIndex;
                for (int i = sortedIndex; i < cardSummaryParent.childCount; ++i)
                {
                    Transform target = cardSummaryParent.GetChild(i);
                    
                    PackCardSummaryPresenter summaryCard = target.GetComponent<PackCardSummaryPresenter>();
                    int targetRarity = (int) summaryCard.Rarity;
                    // if the current target is more suitable for the current sorted position -> update
                    if (targetRarity > highestRarityThreshold)
                    {
                        highestRarityThreshold = targetRarity;
                        mostSuitableIndexForSorting = i;
                    }
                }

                // sort most suitable element to current target index
                cardSummaryParent.GetChild(mostSuitableIndexForSorting).SetSiblingIndex(sortedIndex);
                // Reset for the next pass; starting from -1 means any rarity value of 0 or more is
                // picked at least once per pass.
                highestRarityThreshold = -1;
            }
        }

        public void HideSummary()
        {
            gameObject.SetActive(false);
            cardSummaryParent.transform.DestroyChildren();
        }

        private IEnumerator EnableContinueButton(float delay)
        {
            // The button is disabled at once and re-enabled only after the delay.
            continueButton.interactable = false;
            yield return new WaitForSeconds(delay);
            continueButton.interactable = true;
        }
        #endregion
    }
}
