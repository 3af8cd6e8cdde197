/*
 * Forwards a preview card's animation-finished and cancel actions to the card collection view.
 */
using UnityEngine;
using MELROREN.Audio;

namespace MELROREN.UI
{
	public class PreviewCard : MonoBehaviour
	{
		[SerializeField]
		private CardCollectionViewController collectionView;

		public void OnUseAnimationFinish()
		{
			collectionView.TurnOffPreview();
			collectionView.UpdatePresentersAfterSwitch();
		}

		/// <summary>
		/// Cancels the card use, then plays the button click sound if audio is available.
		/// </summary>
		public void OnCancelClicked()
		{
			collectionView.CancelUseCard();
			AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ButtonClick);
		}
	}
}
