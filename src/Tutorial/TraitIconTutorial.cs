using MELROREN.Properties;
using MELROREN.UI;
using UnityEngine;

namespace MELROREN.Tutorial
{
    /// <summary>
    /// The first card shown with a trait: the trait's explanation, the pointer at the card's trait
    /// icons; it ends finished on the next tap. TutorialController starts it, then gives it the card
    /// and trait with SetData.
    /// </summary>
    public class TraitIconTutorial : TutorialBase
    {
        private const float TraitIconsPointerRotation = 90.0f;
        private static readonly Vector2 TraitIconsPointerOffset = new Vector2(0.0f, -0.5f);

        public TraitIconTutorial(TutorialController controller) : base(controller)
        {
        }

        public void SetData(CardAtLevelPresenter card, CardProperties.Trait trait)
        {
            EnableScreenClick();
            ShowCenterText(CalrofenLocalizations.GetTraitExplanation(trait), false);
            PointAt(card.TraitIcons.GetComponent<RectTransform>(), TraitIconsPointerOffset, TraitIconsPointerRotation);
            RunOnClick(() => EndTutorial(true, true));
        }
    }
}
