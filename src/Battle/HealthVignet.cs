using MELROREN.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.Battle
{
    /// <summary>
    /// This component manages the occurrence of the vignet image that shows every time the player has lost health.
    /// </summary>
    
    public class HealthVignet : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroupFader fadeAnimation;
        [SerializeField]
        private RawImage vignetImage;
        [SerializeField]
        private float fiftyPercentAlphaDamage = 200;

        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Looked up once here because TakeDamage reads the fader's current alpha to continue an
        /// interrupted fade.
        /// </summary>
        private void Start()
        {
            _canvasGroup = fadeAnimation.GetComponent<CanvasGroup>();
            fadeAnimation.gameObject.SetActive(false);
            fadeAnimation.FadeInCompletedEvent += FadeDone;
        }

        private void OnDestroy()
        {
            fadeAnimation.FadeInCompletedEvent -= FadeDone;
        }

        /// <summary>
        /// Opacity follows damage / (fiftyPercentAlphaDamage + damage): with the default 200, a hit
        /// of 200 gives 0.5 and a hit of 600 gives 0.75, so it never reaches 1.
        /// </summary>
        public void TakeDamage(float damage)
        {
            // it can interrupt itself while still fading, so we need to remember previous opacity in case this happens
            var prevColor = vignetImage.color;
            var interruptedOpacity = _canvasGroup.alpha * prevColor.a;
            
            // alpha value in color governs how visible the overlay image will be
            var opacity = damage / (fiftyPercentAlphaDamage + damage);

            
            // modify the color of the image to apply the visibility based on extra damage
            var color = vignetImage.color;
            color.a = opacity;
            vignetImage.color = color;
            
            fadeAnimation.gameObject.SetActive(true);
            
            // modify the animation curve to continue regardless of the current fade
            var keys = fadeAnimation.Curve.keys;
            // The curve's first key scales the new alpha, so starting at interrupted/new opacity
            // resumes from what is on screen; e.g. 0.3 still visible with a new 0.6 starts the
            // curve at 0.5.
            keys[0].value = interruptedOpacity / opacity;
            fadeAnimation.Curve.keys = keys;
            fadeAnimation.FadeIn();
        }

        /// <summary>
        /// Hides the overlay after the fade so the next hit starts from an inactive object.
        /// </summary>
        public void FadeDone(CanvasGroupFader sender)
        {
            sender.gameObject.SetActive(false);
        }
    }
}
