/*
 * Shows a card pack for a reward and exposes its serialized tweener and move track so other code
 * can animate the pack.
 */
using Tweening;
using MELROREN.Model;
using UnityEngine;

namespace MELROREN.UI {
	public class CardPackRewardPromisePresenter : CardPackPresenter {

		[Header("Animation")]

		[SerializeField]
		private Tweener cardPackTweener;

		[SerializeField]
		private TransformToTargetTweenerTrack cardPackMoveTrack;

		[SerializeField]
		private CanvasGroup canvasGroup;

		private CardPackReward _reward;

		public CardPackReward Reward {
			get { return _reward; }
		} 

		public Tweener Tweener {
			get { return cardPackTweener; }
		}

		public TransformToTargetTweenerTrack MoveTrack {
			get { return cardPackMoveTrack; }
		}

		/// <summary>
		/// Keeps the reward and hands only its pack type to the base presenter for display.
		/// </summary>
		public void SetReward(CardPackReward reward) {
			_reward = reward;
			SetData(reward.PackType);
		}
	}
}
