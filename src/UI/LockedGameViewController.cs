/*
 * Shows the screen used when the game is locked, with a message and an action button. Awake sets
 * the update-required message, and SetReason can switch to the beta-ended text. The button opens
 * an email draft when the beta has ended and the app store link when an update is needed. Any
 * other reason changes neither the texts nor the button's action.
 */
using IXBERO.Localization;
using MELROREN.SceneLoading;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	public class LockedGameViewController : MonoBehaviour
	{
		[SerializeField]
		private Text reasonText;
		[SerializeField]
		private GameObject actionButton;
		[SerializeField]
		private Text actionButtonText;

		private LockReason _reason;

		private void Awake()
		{
			SetReason(LockReason.NewVersionAvailable);
		}

		public void SetReason(LockReason reason)
		{
			_reason = reason;
			switch (_reason)
			{
				case LockReason.BetaEnded:
				{
					BetaEnded();
					break;
				}
				case LockReason.NewVersionAvailable:
				{
					NewVersionAvailable();
					break;
				}
			}
		}

		public void OnActionButtonClicked()
		{
			switch (_reason)
			{
				case LockReason.BetaEnded:
				{
					Application.OpenURL(string.Format("mailto:betatest@studio.example"));
					break;
				}
				case LockReason.NewVersionAvailable:
				{
					Application.OpenURL(Constants.AppStoreURL);
					break;
				}
			}
		}

		private void BetaEnded()
		{
			// The locked message has the game's full title inserted into it.
			reasonText.SetOriginalText(Localization.Format(Localization.Key("CALROFEN_GAME_LOCKED"), SharedKeys.GetFullTitle()));
			actionButtonText.SetOriginalText(Localization.Key("CALROFEN_SEND_FEEDBACK"));
			actionButton.SetActive(true);
		}

		private void NewVersionAvailable()
		{
			reasonText.SetOriginalText(Localization.Key("update_required"));
			actionButtonText.SetOriginalText(Localization.Key("update_imperative_verb"));
			actionButton.SetActive(true);
		}
	}
}
