/*
 * Drives the coloured rays behind a revealed card. SetEffect or SetRarity picks one colour that
 * both images share, and FadeIn, FadeOut and SkipFadeInDelay only set animator triggers. A
 * callback passed to FadeIn is stored and polled in Update until the animator reports the FadeIn
 * state, then called once.
 */
using System;
using MELROREN.CardPacks;
using MELROREN.ExtensionMethods;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class CardRaysPresenter : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private Image image;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private Color coinsColor;
        [SerializeField]
        private Color diamondsColor;

        private static readonly int FadeInStateShortNameHash = Animator.StringToHash("FadeIn");
        private static readonly int FadeInTriggerHash = Animator.StringToHash("FadeIn");
        private static readonly int FadeOutTriggerHash = Animator.StringToHash("FadeOut");
        private static readonly int SkipFadeInDelayTriggerHash = Animator.StringToHash("SkipFadeInDelay");

        /// <summary>
        /// Holds at most one pending callback; a later FadeIn call replaces it, and passing null
        /// cancels it.
        /// </summary>
        private Action _fadingInCallback;
        
        protected void Update()
        {
            // Polled every frame because setting the trigger does not put the animator into the
            // state immediately. It is cleared after the call so it runs only once.
            if (_fadingInCallback != null && animator.IsInState(FadeInStateShortNameHash))
            {
                _fadingInCallback();
                _fadingInCallback = null;
            }
        }
        
        public void SetEffect(ICardPackEffect effect)
        {
            // Set Color
            if (effect.Type == EffectTypes.Coins)
            {
                image.color = coinsColor;
            }
            else if (effect.Type == EffectTypes.Diamonds)
            {
                image.color = diamondsColor;
            }
            else if (effect.Type == EffectTypes.Card)
            {
                CardProperties cardProperties = new CardProperties(((CardEffect) effect).Name);
                image.color = GlobalUIColors.GetAdditiveRarityColor(cardProperties.Rarity);
            }
            backgroundImage.color = image.color;
        }

        public void SetRarity(CardProperties.CardRarity rarity)
        {
            image.color = GlobalUIColors.GetAdditiveRarityColor(rarity);
            backgroundImage.color = image.color;
        }

        public void FadeIn(Action fadedInCallback = null)
        {
            _fadingInCallback = fadedInCallback;
            animator.SetTrigger(FadeInTriggerHash);
        }

        public void FadeOut()
        {
            animator.SetTrigger(FadeOutTriggerHash);
        }

        public void SkipFadeInDelay()
        {
            animator.SetTrigger(SkipFadeInDelayTriggerHash);
        }
    }
}
