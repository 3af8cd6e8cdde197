/*
 * Shows a card pack's sprite on a UI Image, taking either the small or the large sprite for the
 * pack type from a CardPackImages set, depending on the resolution chosen in the Inspector.
 */
using MELROREN.CardPacks;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class CardPackPresenter : MonoBehaviour
    {
        public enum Size
        {
            Small,
            Large
        }

        [SerializeField]
        private Image cardPackImage;

        [SerializeField]
        private CardPackImages cardPackImages;

        [SerializeField]
        private Size imageResolution = Size.Large;

        public Size ImageResolution
        {
            get { return imageResolution; }
        }

        public Image CardPackImage
        {
            get { return cardPackImage; }
        }

        /// <summary>
        /// Replaces the current sprite on each call, and any resolution other than Small gets the
        /// large sprite.
        /// </summary>
        public void SetData(CardPackType type)
        {
            if (imageResolution == Size.Small)
            {
                cardPackImage.sprite = cardPackImages.GetSmallSprite(type);
            }
            else
            {
                cardPackImage.sprite = cardPackImages.GetLargeSprite(type);
            }
        }
    }
}
