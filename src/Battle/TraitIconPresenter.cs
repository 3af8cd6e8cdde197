using System.Collections;
using MELROREN.Effects;
using MELROREN.ExtensionMethods;
using MELROREN.Properties;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.Battle
{
    /// <summary>
    /// One ability icon: it can be clicked to explain the trait, and it plays a use animation
    /// before hiding.
    /// </summary>
    public class TraitIconPresenter : MonoBehaviour
    {
        [SerializeField] 
        private CardProperties.Trait trait;

        [SerializeField] 
        private Button buttonComponent;

        [SerializeField] 
        private ImageGlowAnimation glowAnimation;
        
        [SerializeField] 
        private Image traitImage;

        [SerializeField]
        private Image additiveImage;

        [SerializeField]
        private LayoutElement layoutElement;

        [SerializeField] 
        private Animator animator;

        [SerializeField]
        private TraitIconPresenter mirroredPresenter;
        
        private static readonly int UseTriggerHash = Animator.StringToHash("Use");
        private static readonly int ResetTriggerHash = Animator.StringToHash("Reset");
        private static readonly int UseStateHash = Animator.StringToHash("TraitIconUse");

        /// <summary>
        /// Time the icon last became enabled; CoUse waits until it has been visible for
        /// MinSecondsVisibleBeforeUse.
        /// </summary>
        private float _activationTime;
        
        private const float MinSecondsVisibleBeforeUse = 0.5f;

        public CardProperties.Trait Trait
        {
            get { return trait; }
        }
        
        public void Initialize(bool clickable, bool showGlowAnimation, float preferredSize)
        {
            buttonComponent.enabled = clickable;
            traitImage.raycastTarget = clickable;
            glowAnimation.enabled = showGlowAnimation;
            layoutElement.preferredWidth = preferredSize;
            layoutElement.preferredHeight = preferredSize;
        }

        //In a use animation coroutine, the minimum time is recorded
        //that the icon needs to be active for for the gameplay to continue
        //and because the active icons are reset every round
        //(with the result being that the icon will never actually play the Use anim
        //when moving around with cards, in effect),
        //this ensures that icons which are no longer active will still play the use animation
        //for a limited time
        private void OnEnable()
        {
            // Clears triggers left over from an earlier use so a re-enabled icon does not play at
            // once.
            animator.ResetTrigger(ResetTriggerHash);
            animator.ResetTrigger(UseTriggerHash);
            
            _activationTime = Time.time;
        }

        public void SetImage(Sprite sprite)
        {
            traitImage.sprite = sprite;
            additiveImage.sprite = sprite;
        }

        public TraitIconPresenter GetMirroredPresenter()
        {
            if (mirroredPresenter == null)
            {
                return this;
            }

            return mirroredPresenter;
        }

        public void PlayUseAnimation()
        {
            StartCoroutine(CoUse());
        }

        public void OnClick()
        {
            // Shows an explanation alert for this icon's trait.
            IXBERO.AlertSystem.AlertController.Instance.Show<TraitExplanationAlert>(x => x.ShowExplanation(trait));
        }

        private IEnumerator CoUse()
        {
            //delay until the icon has been allowed to be visible for at least as long as it's
            //minimum required duration
            var visibleTimeRemaining = _activationTime + MinSecondsVisibleBeforeUse - Time.time;
            if (visibleTimeRemaining > 0)
            {
                yield return new WaitForSeconds(visibleTimeRemaining);
            }
            
            //then play use animation
            animator.SetTrigger(UseTriggerHash);

            // The object is hidden once the animator has played the use state out.
            while (!animator.IsInState(UseStateHash))
            {
                yield return null;
            }
            while (animator.IsInState(UseStateHash))
            {
                yield return null;
            }
            
            //then disable game object when finished
            gameObject.SetActive(false);
        }

    }
}
