using System.Collections;
using IXBERO.Localization;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static IXBERO.Localization.Localization;

namespace MELROREN.RewardsScreen
{
	/// <summary>
	/// Class which implements different behaviors and animations for Chest object based on different Chest types.
	/// </summary>
	public class ChestPresenter : MonoBehaviour, IPointerClickHandler
	{
		private const string DefaultLayer = "Default";
		private const string LayerWhileOpening = "OpenedChest";

		private const float TeaseAnimationDelay = 3f;

		private static readonly int OpenTriggerHash = Animator.StringToHash("Open");
		private static readonly int PressTriggerHash = Animator.StringToHash("Press");
		private static readonly int ExitTriggerHash = Animator.StringToHash("Exit");
		private static readonly int OpenIdleStateHash = Animator.StringToHash("chestOpen_idle");
		private static readonly int ExitedStateHash = Animator.StringToHash("ChestDisable");

		[SerializeField]
		private Animator animator = null;
		[SerializeField]
		private Collider clickCollider = null;
		[SerializeField]
		private ChestEffectPresenter effectPresenter = null;

		[Header("Click Effects")]
		[SerializeField]
		private GameObject normalClickEffect = null;
		[SerializeField]
		private GameObject lastClickEffect = null;

		[Header("Open Cost")]
		[SerializeField]
		private Text openCost = null;
		[SerializeField]
		private GameObject openCostRoot = null;
		[SerializeField]
		private Color defaultCostColor = Color.white;
		[SerializeField]
		private Color insufficientFundsCostColor = Color.white;

		[Header("Move To Position Animation")]
		[SerializeField]
		private AnimationCurve moveToPositionCurve = null;
		[SerializeField]
		private float moveToPositionDuration = 0f;

		private bool _wasClicked = false;
		private RewardsSceneController _controller;
		private Reward _reward;
		private Transform _openChestTransform;

		private IEnumerator _openChestRoutine;

		public bool WasOpened { get; private set; }
		public bool FinishedTeaseAnimation { get; private set; }

		/// <summary>
		/// Coroutines run on the controller, not on this object, so they are not stopped when this
		/// chest is deactivated.
		/// </summary>
		private MonoBehaviour CoroutineRunner
		{
			get { return _controller; }
		}

		/// <summary>
		/// Assigns data to this chest presenter.
		/// </summary>
		/// <param name="reward">Reward for this chest.</param>
		/// <param name="controller">Rewards scene controlelr.</param>
		/// <param name="openChestTransform">Transform for the open chest position.</param>
		/// <param name="openCost">Cost for opening this chest in Coins.</param>
		public void SetData(Reward reward, RewardsSceneController controller, Transform openChestTransform, int openCost)
		{
			_reward = reward;
			_openChestTransform = openChestTransform;
			_controller = controller;

			WasOpened = false;
			FinishedTeaseAnimation = false;

			// Activated before SetOpenCost so the cost indicator state applies to a visible
			// object.
			gameObject.SetActive(true);

			SetOpenCost(openCost);
		}

		// @Interface: IPointer Handler
		public void OnPointerClick(PointerEventData eventData)
		{
			// Taps are ignored while the controller reports that the cost cannot be paid; the cost
			// colour shows why.
			if (_controller.CanSpendCost)
			{
				// Keeping the routine reference marks this chest as the one being opened, which
				// OnScreenClicked checks.
				CoroutineRunner.StartCoroutine(_openChestRoutine = CoOpenRoutine());
			}
		}

		/// <summary>
		/// Sets whether this chest's collider is enabled.
		/// </summary>
		/// <param name="enabled">Value indicating whether this chest's collider is enabled."/></param>
		public void SetColliderEnabled(bool enabled)
		{
			// Use the collider to prevent the whole object from being clickable, so that we
			// don't block the other clickable objects from being interactive.
			clickCollider.enabled = enabled;
		}

		/// <summary>
		/// Sets the visibility for the cost indicator of this chest.
		/// </summary>
		/// <param name="visible">Whether the cost indicator should be visible.</param>
		public void SetCostVisible(bool visible)
		{
			// An opened chest never shows its cost again, whatever is passed in.
			openCostRoot.SetActive(visible && !WasOpened);
		}

		/// <summary>
		/// Sets a new Coin cost for this chest, and updates the UI to show this change.
		/// </summary>
		/// <param name="cost">The new value for the cost in Coins.</param>
		public void SetOpenCost(int cost)
		{
			var color = _controller.CanSpendCost ? defaultCostColor : insufficientFundsCostColor;
			// A zero cost hides the indicator, so free chests show no price.
			openCostRoot.SetActive(cost > 0 && !WasOpened);
			TextLocalizer.SetOriginalText(openCost, Colored(color, Integer(cost)), true, true);
		}

		/// <summary>
		/// Shows an animation for how the chest "teases" the player when it's ready to be opened.
		/// </summary>
		public void ShowTeaseAnimation()
		{
			CoroutineRunner.StartCoroutine(CoTeaseAnimation());
		}

		public void OnScreenClicked()
		{
			// Use this hack to make sure the chest doesn't get its click animation when it's not
			// on the current opening sequence.
			if (_openChestRoutine != null)
			{
				_wasClicked = true;
			}
		}

		private IEnumerator CoOpenRoutine()
		{
			// The controller is told first, before any visual change, so it can charge the cost
			// and lock out other chests.
			_controller.OnOpeningChest(_reward, this);

			// Hide this instantly, because we should no longer be able to spend cost to open it.
			openCostRoot.SetActive(false);

			// Move this chest to the OpenadChest layer so that it always renders on the top layer.
			gameObject.SetLayer(LayerMask.NameToLayer(LayerWhileOpening), true);

			// Move to the open chest position first.
			float startTime = Time.time;
			float endTime = startTime + moveToPositionDuration;
			Vector3 startingPosition = transform.position;
			Vector3 endPosition = _openChestTransform.position;
			Quaternion startingRotation = transform.rotation;
			Quaternion endRotation = _openChestTransform.rotation;
			// Time-based lerp along the curve; the loop may end before t reaches 1, so the final
			// pose is set exactly afterwards.
			while (Time.time < endTime)
			{
				// A zero duration skips the loop, so the division never runs with zero.
				float t = moveToPositionCurve.Evaluate((Time.time - startTime) / moveToPositionDuration);
				transform.position = Vector3.Lerp(startingPosition, endPosition, t);
				transform.rotation = Quaternion.Slerp(startingRotation, endRotation, t);
				yield return null;
			}

			transform.position = endPosition;
			transform.rotation = endRotation;

			// We need 2 clicks before the chest opens.
			int clicksToGo = 2;
			while (clicksToGo > 0)
			{
				if (_wasClicked)
				{
					_wasClicked = false;

					// Playing the double click animation repeatedly.
					animator.SetTrigger(PressTriggerHash);
					// Disable and enable particle to restart the effect.
					normalClickEffect.SetActive(false);
					normalClickEffect.SetActive(true);
					clicksToGo--;
				}

				yield return null;
			}

			while (!_wasClicked)
			{
				yield return null;
			}

			// Once the final click came, we can finally open the chest.
			normalClickEffect.SetActive(false);
			lastClickEffect.SetActive(true);
			animator.SetTrigger(OpenTriggerHash);

			// Wait for the animation to be over.
			while (!animator.IsInState(OpenIdleStateHash))
			{
				yield return null;
			}

			// Show reward animation
			_controller.OnFinishedOpeningChest();
			effectPresenter.ShowEffect(_reward);

			// Wait for another click to get the reward.
			_wasClicked = false;
			while (!_wasClicked)
			{
				yield return null;
			}

			// Wait for the click effect from the last tap animation to go away
			_wasClicked = false;
			lastClickEffect.SetActive(false);
			_controller.FadeOutRewardTitle();

			// Coins and diamonds don't need to wait for exit, as they don't have timers to start.
			if (_reward.RewardType != RewardType.Coins &&
				_reward.RewardType != RewardType.Diamonds)
			{
				// Wait for the reward animation to exit
				yield return CoroutineRunner.StartCoroutine(effectPresenter.Exit());
			}

			// Only the card packs have an open animation.
			if (_reward.RewardType == RewardType.CardPack)
			{
				CardPackReward packEffect = (CardPackReward)_reward;
				yield return CoroutineRunner.StartCoroutine(_controller.OpenCardPack(packEffect));
			}

			// Wait for the chest to finish its open animation
			animator.SetTrigger(ExitTriggerHash);
			// Cleared before waiting for the exit state, so further screen taps no longer register
			// and the chest cannot be tapped again.
			WasOpened = true;
			_openChestRoutine = null;
			clickCollider.enabled = false;
			while (!animator.IsInState(ExitedStateHash))
			{
				yield return null;
			}

			// Called only after the exit animation reaches its final state.
			_controller.OnChestExited();
		}

		/// <summary>
		/// Opens the chest without cost or taps, shows its reward for a fixed time, then hides it;
		/// FinishedTeaseAnimation marks completion.
		/// </summary>
		private IEnumerator CoTeaseAnimation()
		{
			animator.SetTrigger(OpenTriggerHash);

			// Wait for the animation to be over.
			while (!animator.IsInState(OpenIdleStateHash))
			{
				yield return null;
			}

			effectPresenter.ShowEffect(_reward);
			// A cost of zero hides the price indicator of the teased chest.
			SetOpenCost(0);

			// Wait for some time
			yield return new WaitForSeconds(TeaseAnimationDelay);
			yield return CoroutineRunner.StartCoroutine(effectPresenter.Exit());

			FinishedTeaseAnimation = true;
		}
	}
}
