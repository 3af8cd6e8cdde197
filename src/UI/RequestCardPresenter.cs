using MELROREN.Model;
using UnityEngine;
using UnityEngine.UI;
using IXBERO.Localization;

namespace MELROREN.UI
{
	/// <summary>
	/// Used to present a card in a card request list of the card request alert.
	/// </summary>
	public class RequestCardPresenter : UICardPresenter
	{

		#region Exposed in Unity

		[SerializeField]
		private GameObject selectedUnderlay;

		[SerializeField]
		private Image progressBarFill;

		[SerializeField]
		private TMPro.TextMeshProUGUI progressBarLabel;

		#endregion

		private CardRequestAlert _alert;

		/// <summary>
		/// Toggles the card to the selected state, and notifies the card request alert of the change.
		/// </summary>
		public override void OnCardClicked()
		{
			SetSelected(true);
			// The card is marked selected before the alert is told; the alert is expected to clear
			// the other presenters.
			_alert.SelectCard(this);
		}

		/// <summary>
		///Sets a card for the presenter, set the progress bar and sets the alert controller.
		/// </summary>
		public void SetCard(PlayerCard card, CardRequestAlert alert)
		{
			SetCard(card);
			// Set the card first, since SetCard from the base class must run before the progress
			// is shown.
			SetProgress(card.Progress, card.RequiredProgressForNextLevel);
			// The alert is stored after the base setup, so OnCardClicked only works once this
			// overload has been called.
			_alert = alert;
		}

		/// <summary>
		/// Shows or hides the selected underlay of the card.
		/// </summary>
		public void SetSelected(bool selected)
		{
			selectedUnderlay.SetActive(selected);
		}

		private void SetProgress(long current, long nextMax)
		{
			// A non-positive target counts the bar as full: 30 and 0 become 30/30, fill 1.
			if (nextMax <= 0)
			{
				nextMax = current;
			}
			// The fill is clamped, so progress beyond the target still shows a full bar; for
			// example 120 of 100 gives fill 1 while the label reads 120 and 100.
			progressBarFill.fillAmount = nextMax > 0 ? Mathf.Clamp01((float)current / nextMax) : 1f;
			progressBarLabel.SetOriginalText(Localization.Format(IXBERO.Localization.Localization.Key("progress"), Localization.Integer(current), Localization.Integer(nextMax)));
		}
	}
}
