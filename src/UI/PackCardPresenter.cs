/*
 * Shows one card drawn from a pack on a 3D card. SetData sets it up as diamonds, coins or a player
 * card with matching sparkle, overlay and sound, and the animator then plays the enter and leave
 * animations. SkipEnterAnimation sets the Skip trigger, IsInEnteringState reports whether the
 * enter state is playing, and CoLeaveAndDestroy triggers the leave animation and destroys the
 * object when it ends.
 */
using System.Collections;
using MELROREN.Audio;
using MELROREN.Battle;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class PackCardPresenter : MonoBehaviour
    {
        #region Consts
        private const string DiamondsTextureName = "RewardDiamondsIcon";
        private const string CoinsTextureName = "RewardCoinsIcon";
        /// <summary>
        /// Passed as the second argument to PlayIfAvailable for each effect type's reveal sound.
        /// </summary>
        private const float _revealAnimationTime = 0.75f;
        /// <summary>
        /// Seconds waited before the Leave trigger, unless CoLeaveAndDestroy is asked to skip the
        /// animation.
        /// </summary>
        private const float _leaveDelay = 0.4f;
        #endregion

        #region Class variables
        [SerializeField]
        private Generic3DCardPresenter cardPresenter;
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private TraitIconController traitIcons;
        [SerializeField]
        private GameObject coinSparkleEffect;
        [SerializeField]
        private GameObject diamondSparkleEffect;
        [SerializeField]
        private Image currenciesImage;
        [Space(8)]
        [SerializeField]
        private Texture2D currenciesFrontTexture;
        [SerializeField]
        private Sprite coinsTexture;
        [SerializeField]
        private Sprite diamondsTexture;

        private static readonly int EnterStateShortNameHash = Animator.StringToHash("enter");
        private static readonly int LeaveStateShortNameHash = Animator.StringToHash("leave");
        private static readonly int SkipTriggerHash = Animator.StringToHash("Skip");
        private static readonly int LeaveTriggerHash = Animator.StringToHash("Leave");
        #endregion

        #region Properties
        public Animator AnimationController
        {
            get { return animator; }
        }

        public bool IsInEnteringState
        {
            get { return animator.IsInState(EnterStateShortNameHash); }
        }
        #endregion

        #region Class functions
        public void SetData(ICardPackEffect effect)
        {
            // CardMoved plays on every call, even for an effect type that no branch handles; such
            // a type otherwise changes nothing.
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardMoved);

            if (effect.Type == EffectTypes.Diamonds)
            {
                // 3D card
                cardPresenter.SetCurrency(currenciesFrontTexture);

                coinSparkleEffect.SetActive(false);
                diamondSparkleEffect.SetActive(true);

                // 2D diamonds overlay
                currenciesImage.enabled = true;
                currenciesImage.sprite = diamondsTexture;

                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.DiamondsAdded, _revealAnimationTime);
            }
            else if (effect.Type == EffectTypes.Coins)
            {
                // 3D card
                cardPresenter.SetCurrency(currenciesFrontTexture);

                coinSparkleEffect.SetActive(true);
                diamondSparkleEffect.SetActive(false);

                // 2D coins overlay
                currenciesImage.enabled = true;
                currenciesImage.sprite = coinsTexture;

                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CoinsAdded, _revealAnimationTime);
            }
            else if (effect.Type == EffectTypes.Card)
            {
                CardEffect cardEffect = (CardEffect) effect;
                // The card is looked up on the player by the effect's name, so the drawn card must
                // already be in the player's collection for card.Properties to be read.
                PlayerCard card = RootController.Instance.Player.GetCardByName(cardEffect.Name);

                cardPresenter.SetCard(card.Properties, RootController.Instance.CardSpriteLoadingController.GetCardFullSprite(card.Properties.SpriteIdentifier).texture);
                traitIcons.Initialize(card.Properties, card.Level, false, -1);

                coinSparkleEffect.SetActive(false);
                diamondSparkleEffect.SetActive(false);

                // The currency overlay is turned off so that only the 3D card artwork shows.
                currenciesImage.enabled = false;

                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardMoved, _revealAnimationTime);
            }
        }

        public void SkipEnterAnimation()
        {
            animator.SetTrigger(SkipTriggerHash);
        }

        /// <summary>
        /// With skipAnimation true, the leave delay is skipped. The animator must reach the leave
        /// state at normalized time 1 after the Leave trigger, or this coroutine waits forever.
        /// </summary>
        public IEnumerator CoLeaveAndDestroy(bool skipAnimation = false)
        {
            if (!skipAnimation)
            {
                yield return new WaitForSeconds(_leaveDelay);
            }

            // The trigger is set after the optional 0.4 s wait, and the loop then polls once per
            // frame.
            animator.SetTrigger(LeaveTriggerHash);

            while (!animator.IsInState(LeaveStateShortNameHash, normalizedTimeThreshold: 1f))
            {
                yield return null;
            }

            Destroy(gameObject);
            yield return null;
        }
        #endregion
    }
}
