using UnityEngine;

namespace MELROREN.Tutorial
{
	/// <summary>
	/// The tutorial's dark overlay with a clear hole over the highlighted rect. Outside the hole the
	/// overlay catches every tap; the hole lets taps through to what it shows unless its own click
	/// overlay is enabled.
	/// </summary>
	public class MaskedOverlayPresenter : MonoBehaviour
	{
		[SerializeField]	RectTransform hole;
		[SerializeField]	GameObject holeClickOverlay;

		/// <summary>
		/// The rect is in the overlay's local space, its position the hole's centre, as
		/// TutorialPresenter.GetLocalRect gives it.
		/// </summary>
		public void MaskRect(Rect rect, bool clickOverlayEnabled)
		{
			hole.localPosition = rect.position;
			hole.sizeDelta = rect.size;
			holeClickOverlay.SetActive(clickOverlayEnabled);
		}
	}
}
