/*
 * Shows one league row of the tournament ladder and runs its reward animations. UpdateData works
 * out a checked state from the player's highest awarded league. It then applies the checked or
 * unchecked material, the selected sprites, the diamond amount and a reused list of card pack
 * reward presenters. SetAnimationData must be called before the first SetData, because new card
 * pack presenters read the card pack end position when they are created. The coroutines
 * AwardDiamonds, OpenCardPack and FlipAndUpdate are driven by the caller's coroutine, and
 * FlipAndUpdate refreshes the row halfway through the flip, while the row is edge-on.
 */
using Invoker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tweening;
using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.CardPacks;
using MELROREN.Effects;
using MELROREN.ExtensionMethods;
using MELROREN.GameSparks;
using MELROREN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	// A league presenter presents two pieces of states:
	// 1. Reward states: reflect the current state of the player in terms of already having collected the rewards of this league or not 
	// 2. Briging states: reflect the bridging animations when reaching this league for the first time (both feature card packs or diamonds)

	public partial class LeaguePresenter : MonoBehaviour
	{
		[SerializeField][Header("Backgrounds")] private Image backgroundImage;

		[SerializeField] private Sprite selectedSprite;

		[SerializeField] private Sprite nonSelectedSprite;

		[SerializeField] private Image[] insetImages;

		[SerializeField] private Sprite selectedInsetSprite;

		[SerializeField] private Sprite nonSelectedInsetSprite;

		[SerializeField][Header("League elements")]private Image leagueIcon;

		/// <summary>
		/// Indexed by the tournament's league icon index, which UpdateData clamps into range.
		/// </summary>
		[SerializeField] private SpriteArray leagueIcons;

		[SerializeField] private Image trophyIcon;

		[SerializeField] private Text trophyBoundary;

		[SerializeField] private Image diamondsIcon;

		[SerializeField] private Text diamondsReward;

		[SerializeField] private RectTransform cardPackList;

		[SerializeField] private CardPackRewardPromisePresenter cardPackRewardPrefab;

		[SerializeField] private GameObject rewardOffset;

		[SerializeField] private GameObject rewardsCheckmark;

		[SerializeField][Header("Animations")]private GameObject animationRoot;

		[SerializeField] private GameObject particleRoot;

		[SerializeField] private TransformToTargetTweenerTrack flyingDiamondTrack;

		[SerializeField] private CoinToGUISpawner flyingDiamondsSpawner;

		/// <summary>
		/// Seconds the diamond spawner stays active; also passed as the duration of the profile
		/// bar's diamond counter animation.
		/// </summary>
		[SerializeField] private float flyingDiamondsSpawnDuration;

		/// <summary>
		/// Maps normalized flip time (0 to 1) to an angle in degrees; FlipAndUpdate mirrors values
		/// above 90.
		/// </summary>
		[SerializeField] private AnimationCurve flipCurve;

		[SerializeField] private float flipDuration;

		[SerializeField] private ParticleSystem[] flipParticles;

		/// <summary>
		/// Resolved on first use from the root controller and cached once it is non-null.
		/// </summary>
		private TournamentController TournamentController
		{
			get
			{
				if (_tournamentController == null)
				{
					_tournamentController = RootController.Instance.GameSparksControllerGame.TournamentController;
				}
				return _tournamentController;
			}
		}

		private League _league;
		private readonly List<CardPackRewardPromisePresenter> _cardPackPresenters = new List<CardPackRewardPromisePresenter>();

		private TournamentController _tournamentController;
		private Transform _cardPackEndPosition;
		private RectTransform _flyingEffectsParent;

		private CardPackView _cardPackView;
		private Material _checkedMaterial;
		private Material _uncheckedMaterial;

		/// <summary>
		/// Looks up the card pack view once; OpenCardPack shows and hides this same instance.
		/// </summary>
		private void Awake()
		{
			_cardPackView = NavigationController.Instance.GetViewOfType<CardPackView>();
		}

		/// <summary>
		/// Hides the spawner and particle roots each time the row is enabled, so effects left
		/// active when a running coroutine was stopped by disabling do not reappear.
		/// </summary>
		private void OnEnable()
		{
			flyingDiamondsSpawner.gameObject.SetActive(false);
			particleRoot.SetActive(false);
		}

		/// <summary>
		/// Stores the shared targets and materials that SetData and FillCardPackList read, so call
		/// this first; it also points the diamond track at the HUD and parents spawned diamonds
		/// under the effects parent.
		/// </summary>
		public void SetAnimationData(Transform diamondEndPosition, RectTransform flyingEffectsParent, Transform cardPackEndPosition, Material checkedMaterial, Material uncheckedMaterial)
		{
			_flyingEffectsParent = flyingEffectsParent;
			_cardPackEndPosition = cardPackEndPosition;

			_checkedMaterial = checkedMaterial;
			_uncheckedMaterial = uncheckedMaterial;

			flyingDiamondTrack.SetToValue(diamondEndPosition);
			flyingDiamondsSpawner.SetTargetParent(_flyingEffectsParent);
		}

		/// <summary>
		/// Keeps the league and refreshes every visual at once; with isLoggedInAndEntered false the
		/// row is drawn unchecked and unselected, whatever has been awarded.
		/// </summary>
		public void SetData(League league, bool isLoggedInAndEntered)
		{
			_league = league;
			UpdateData(isLoggedInAndEntered);
		}

		/// <summary>
		/// Applies the pending diamond rewards through the rewards controller and animates only
		/// when some were added; a result of zero or less ends at once with no visual change.
		/// </summary>
		public IEnumerator AwardDiamonds()
		{
			int diamondsAdded = TournamentController.RewardsController.ApplyPendingDiamondLeagueRewards();

			if (diamondsAdded <= 0)
			{
				yield break;
			}
			// The player total is read after the rewards are applied, so the counter animates from
			// the total minus the added amount: 150 after adding 50 animates 100 to 150.
			long diamondsTo = RootController.Instance.Player.Diamonds;
			long diamondsFrom = diamondsTo - diamondsAdded;

			flyingDiamondsSpawner.gameObject.SetActive(true);
			float flyTime = flyingDiamondTrack.Duration;
			// The profile bar counter animation is handed to ActionRoutine together with the
			// flight time of one diamond along the track.
			StartCoroutine(ActionRoutine.InvokeAction(
				() => ProfileBarPresenter.Instance.AnimateDiamonds(diamondsFrom, diamondsTo, flyingDiamondsSpawnDuration),
				flyTime
			));

			flyingDiamondsSpawner.gameObject.SetActive(true);
			// The spawner emits for the spawn duration; the extra flyTime wait lets the last
			// spawned diamonds reach the HUD before the icon is greyed and the amount is hidden.
			yield return new WaitForSeconds(flyingDiamondsSpawnDuration);
			flyingDiamondsSpawner.gameObject.SetActive(false);
			yield return new WaitForSeconds(flyTime);

			diamondsIcon.material = _checkedMaterial;
			diamondsReward.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows the card pack view for the given pack and suspends until the user leaves it; a
		/// null pack returns without showing anything.
		/// </summary>
		public IEnumerator OpenCardPack(CardPack cardPack)
		{
			if (cardPack == null)
			{
				yield break;
			}

			bool cardPackOpened = false;
			_cardPackView.gameObject.SetActive(true);
			_cardPackView.SetViewStatus(ViewStatus.Showing);
			_cardPackView.ShowOpenTransition(animation => _cardPackView.SetViewStatus(ViewStatus.Shown));

			// let cardpack init
			_cardPackView.OpenPack(cardPack);
			// The exit callback sets a local flag that WaitUntil polls below; nothing else ends
			// the wait.
			_cardPackView.SetActionAfterExit(() =>
			{
				cardPackOpened = true;
			});

			// wait until user closes cardpack
			yield return new WaitUntil(() => cardPackOpened);
			// The status is stepped through Hiding and then Hidden, in that order, before the
			// object is deactivated.
			_cardPackView.SetViewStatus(ViewStatus.Hiding);
			_cardPackView.SetViewStatus(ViewStatus.Hidden);
			_cardPackView.gameObject.SetActive(false);
		}

		/// <summary>
		/// Rotates animationRoot around X along flipCurve for flipDuration seconds and swaps the
		/// content midway. With triggerParticles it also shows the particle root, then waits until
		/// each flip particle system stops before hiding it again.
		/// </summary>
		public IEnumerator FlipAndUpdate(bool triggerParticles)
		{
			if (triggerParticles)
			{
				particleRoot.SetActive(true);
			}

			float start = Time.time;
			float normalizedTime = 0f;
			bool updated = false;
			while (normalizedTime < 1f)
			{
				float angle = flipCurve.Evaluate(normalizedTime);
				float rotationAngle = angle;
				// Angles past 90 are mirrored so the row turns edge-on and then back to face the
				// viewer: a curve value of 120 gives a rotation of 60 degrees.
				if (rotationAngle > 90f)
				{
					rotationAngle = 180f - rotationAngle;
				}
				
				animationRoot.transform.localRotation = Quaternion.Euler(rotationAngle, 0f, 0f);
				// On the first frame the curve reaches 90, while the row is edge-on,
				// UpdateData(true) applies the new state; the updated flag stops it from running
				// again on later frames.
				if (angle >= 90f && !updated)
				{
					UpdateData(true);
					updated = true;
				}
				yield return null;
				// Normalized time is measured from Time.time at the start, so a slow frame skips
				// ahead instead of slowing the flip; the loop ends at the first value of 1 or
				// more.
				normalizedTime = (Time.time - start) / flipDuration;
			}

			// Set to exactly zero because the last evaluated frame can stop short of the curve's
			// end.
			animationRoot.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

			if (triggerParticles)
			{
				foreach (ParticleSystem flipParticle in flipParticles)
				{
					// Waits on the systems one after another, so this finishes only when all of
					// them have stopped.
					yield return new WaitUntil(() => flipParticle.isStopped);
				}
				particleRoot.SetActive(false);
			}
		}

		/// <summary>
		/// Checked means the league index is below the highest awarded league and the player is
		/// logged in and entered. With highest 3, leagues 0 to 2 are checked, league 3 gets the
		/// selected sprites without being checked, and 4 and above are plain.
		/// </summary>
		private void UpdateData(bool isLoggedInAndEntered)
		{
			Tournament tournament = TournamentController.CurrentTournament;

			// Is this league already collected by the user?
			bool isChecked = _league.Index < TournamentController.RewardsController.HighestAwardedLeague && isLoggedInAndEntered;

			// The clamp keeps an out-of-range icon index on the first or last sprite.
			leagueIcon.sprite = leagueIcons[Mathf.Clamp(tournament.LeagueIconIndex(_league), 0, leagueIcons.Length - 1)];
			leagueIcon.material = isChecked ? _checkedMaterial : _uncheckedMaterial;

			trophyBoundary.SetOriginalText(_league.MinimumTrophies.Integer());
			trophyIcon.material = isChecked ? _checkedMaterial : _uncheckedMaterial;

			// Set left/right background image and inset image if this is the most recent league (even if you haven't collected it yet)
			if (_league.Index == TournamentController.RewardsController.HighestAwardedLeague && isLoggedInAndEntered)
			{
				backgroundImage.sprite = selectedSprite;

				foreach (Image image in insetImages)
				{
					image.sprite = selectedInsetSprite;
				}
			}
			else
			{
				backgroundImage.sprite = nonSelectedSprite;

				foreach (Image image in insetImages)
				{
					image.sprite = nonSelectedInsetSprite;
				}
			}

			// Both helpers return whether the league offers that reward; the reward offset is
			// shown only when it has both diamonds and card packs.
			bool diamondEnabled = SetDiamondReward(isChecked);
			bool cardPackEnabled = FillCardPackList(isChecked);

			rewardOffset.SetActive(diamondEnabled && cardPackEnabled);
			rewardsCheckmark.SetActive(isChecked);
		}

		/// <summary>
		/// A league with no diamonds hides the icon and leaves the amount text untouched. Otherwise
		/// the amount text is visible only while the reward is unclaimed. Returns whether diamonds
		/// are offered.
		/// </summary>
		private bool SetDiamondReward(bool isChecked)
		{
			int diamondReward = _league.DiamondReward;

			// Hide diamond icon of this league doesn't provide diamonds		
			diamondsIcon.gameObject.SetActive(diamondReward > 0);

			if (diamondReward > 0)
			{
				diamondsReward.gameObject.SetActive(!isChecked);
				if (!isChecked)
				{
					diamondsReward.SetOriginalText(diamondReward.Integer());
				}

				diamondsIcon.material = isChecked ? _checkedMaterial : _uncheckedMaterial;
			}

			return diamondReward > 0;
		}

		private bool FillCardPackList(bool isChecked)
		{
			List<CardPackReward> cardPackRewards = _league.CardPackRewards;
			int cardPackRewardsCount = cardPackRewards.Count;

			// Remove excess card pack reward presenters
			for (int i = _cardPackPresenters.Count - 1; i >= cardPackRewardsCount; i--)
			{
				Destroy(_cardPackPresenters[i].gameObject);
				_cardPackPresenters.RemoveAt(i);
			}

			// Add new reward presenters
			int cardPackPresentersCount = _cardPackPresenters.Count;
			for (int i = 0; i < cardPackRewardsCount; i++)
			{
				if (i >= cardPackPresentersCount)
				{
					// New presenters get the card pack end position as their move target only
					// here. They are parented with worldPositionStays false so they take the
					// list's layout.
					CardPackRewardPromisePresenter newPresenter = Instantiate(cardPackRewardPrefab);
					_cardPackPresenters.Add(newPresenter);
					newPresenter.MoveTrack.SetToValue(_cardPackEndPosition);

					newPresenter.transform.SetParent(cardPackList, false);
				}

				// Every kept presenter is rebound to its reward and material on each call.
				_cardPackPresenters[i].SetReward(cardPackRewards[i]);
				_cardPackPresenters[i].CardPackImage.material = isChecked ? _checkedMaterial : _uncheckedMaterial;
			}

			return cardPackRewardsCount > 0;
		}

		public override string ToString()
		{
			// Labels the row by its trophy boundary text.
			return "LeaguePresenter " + trophyBoundary.text;
		}
	}
}
