/*
 * Presents one victory-screen reward as a clickable 3D card: either a card reward with the
 * player's progress bar, or a coin reward with coin effects. SetData fills the visuals and stores
 * the click callback. EnterAfterTime then schedules the enter animation, and Open or Exit later
 * switch to their own animation. Each transition stops the other tweeners, and Open and Exit also
 * cancel a pending delayed enter. Clicks reach the callback only until Open or Exit runs.
 */
namespace MELROREN.UI
{
	using Controller;
	using Properties;
	using Model;
	using UnityEngine;
	using Utilities;
	using Tweening;
	using UnityEngine.EventSystems;

	public class VictoryScreenCardPresenter : MonoBehaviour, IPointerClickHandler
	{
		private const string EnterTrigger = "Enter";
		private const string ExitTrigger = "Exit";

		public Reward Reward { get; private set; }

		[SerializeField]
		private Generic3DCardPresenter presenter = null;

		[SerializeField]
		private Tweener enterTweener = null;

		[SerializeField]
		private Tweener exitTweener = null;
		
		[SerializeField]
		private Tweener openTweener = null;

		[SerializeField]
		private GameObject coinSparkleEffect = null;
		
		[SerializeField]
		private GameObject coinRoot = null;

		[SerializeField]
		private GameObject progressRoot = null;

		[SerializeField]
		private Texture currenciesFrontTexture = null;

		/// <summary>
		/// Fast-forward multiplier: it divides the enter delay and sets the tween playback speed.
		/// </summary>
		[SerializeField]
		private float ffwdSpeed;

		[SerializeField]
		private CardProgressBar progressBar = null;

		private System.Action<VictoryScreenCardPresenter> _onClickedCallback;
		private bool _clickAllowed = true;
		private Coroutine _enterRoutine;
		
		/// <summary>
		/// Other reward types only log an error, but Reward and the callback are still stored, so
		/// the card still forwards clicks.
		/// </summary>
		public void SetData(Reward reward, System.Action<VictoryScreenCardPresenter> onClickedCallback)
		{
			_onClickedCallback = onClickedCallback;

			Reward = reward;

			if (reward.RewardType == RewardType.Card)
			{
				var cardReward = (CardReward)reward;

				var cardSpriteLoadingController = RootController.Instance.CardSpriteLoadingController;
				CardProperties cardProperties = cardReward.Card;
				presenter.SetCard(cardProperties, cardSpriteLoadingController.GetCardHeadSprite(cardProperties.SpriteIdentifier).texture);

				// The progress bar follows the player's own copy of the card, looked up by the
				// reward's name.
				PlayerCard playerCard = RootController.Instance.Player.GetCardByName(cardReward.Name);
				progressBar.SetCard(playerCard);

				_onClickedCallback = onClickedCallback;

				coinSparkleEffect.SetActive(false);
				coinRoot.SetActive(false);
			}
			else if (reward.RewardType == RewardType.Coins)
			{
				presenter.SetCurrency(currenciesFrontTexture);
				progressBar.SetCard(null);
				_onClickedCallback = onClickedCallback;
				coinSparkleEffect.SetActive(true);
				coinRoot.SetActive(true);
			}
			else
			{
				Debug.LogErrorFormat("Trying to present an unsupported reward of type '{0}'.", reward.RewardType);
			}
		}

		/// <summary>
		/// Calling again replaces any pending enter, so only the latest delay takes effect.
		/// </summary>
		public void EnterAfterTime(float seconds, bool ffwd)
		{
			if (_enterRoutine != null)
			{
				StopCoroutine(_enterRoutine);
			}
			_enterRoutine = StartCoroutine(CoEnterAfterTime(seconds, ffwd));
		}
			
		public void Exit()
		{
			// Cancelling the pending enter keeps a delayed enter from starting on top of the exit
			// animation.
			if (_enterRoutine != null)
			{
				StopCoroutine(_enterRoutine);
			}
			StopTweener(enterTweener);
			StopTweener(openTweener);
			PlayTweener(exitTweener);
			_clickAllowed = false;
		}

		public void Open()
		{
			if (_enterRoutine != null)
			{
				StopCoroutine(_enterRoutine);
			}

			// The progress bar is hidden once the card is opened.
			progressRoot.SetActive(false);
			StopTweener(enterTweener);
			PlayTweener(openTweener);
			StopTweener(exitTweener);
			_clickAllowed = false;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!_clickAllowed)
			{
				return;
			}

			EventTools.Fire(_onClickedCallback, this);
		}

		private System.Collections.IEnumerator CoEnterAfterTime(float seconds, bool ffwd)
		{
			// With ffwd, a 2 second delay and an ffwdSpeed of 4 give a 0.5 second wait.
			yield return new WaitForSeconds(ffwd ? seconds / ffwdSpeed : seconds);
			PlayTweener(enterTweener, ffwd);
			StopTweener(openTweener);
			StopTweener(exitTweener);
		}

		private void StopTweener(Tweener tweener)
		{
			// Idle tweeners are left as they are and not reset.
			if (tweener.IsPlaying)
			{
				tweener.Stop();
				tweener.Reset(false);
			}
		}

		private void PlayTweener(Tweener tweener, bool fastPlayback = false)
		{
			tweener.Reset(false);
			if (!tweener.IsPlaying)
			{
				// Fast playback reuses ffwdSpeed, matching the shortened delay; otherwise the
				// tween runs at normal speed.
				tweener.Play(false, fastPlayback ? ffwdSpeed : 1f);
			}
		}
	}
}
