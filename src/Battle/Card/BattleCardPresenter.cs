/*
 * Drives the visuals of one card on the battle table from a BattleCard model: the grayscale deploy
 * and attack-cooldown progress, the health bar and text, damage and heal pop-ups, the stun wiggle,
 * trait icons and animator triggers. Battle code calls its public methods as events happen. Each
 * method fires an animator trigger, hands effects to BattleCardFx, or starts a coroutine. The
 * coroutine's enumerator is stored so a later call can stop it and run its end handler, which
 * resets what is shown. Init must supply the presenter and controller before Update or clicks use
 * them.
 */
using System.Collections;
using GameSparks;
using GameSparks.Api.Responses;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MELROREN.UI;
using IXBERO.Localization;
using MELROREN.Audio;
using MELROREN.Effects;
using MELROREN.Utilities;

namespace MELROREN.Battle.Card
{
	/// <summary>
	/// Presents a card on the battle table: its health, traits, effects and animations.
	/// Animation triggers are sent to the animator, extra effects run as coroutines.
	/// </summary>
	public class BattleCardPresenter : MonoBehaviour, IPointerClickHandler
	{
		// various animation events
		public event System.Action<BattleCardPresenter> PlayAnimationFinishedEvent;

		#region Animation String Constants

		const string PlayCardTrigger = "PlayCard";
		const string TakeDamageTrigger = "TakeDamage";
		const string DoDamageTrigger = "DoDamage";
		const string KillCardTrigger = "KillCard";
		const string AnticipateAttackTrigger = "AnticipateAttack";

		#endregion
		
		/// <summary>
		/// How many seconds before the card is ready to act the anticipation trigger fires.
		/// </summary>
		const float AnticipateAttackAnimationSeconds = 0.5f;

		#region Serialized Fields

		[Header("Common")]
		[SerializeField]
		private Generic3DCardPresenter cardPresenter;

		[SerializeField]
		private Generic3DCardPresenter dissolvingCardPresenter;

		[SerializeField]
		private MeshRenderer grayScaleImage;
		
		[SerializeField]
		private Animator animator;

		[SerializeField]
		BattleCardFx vfx;

		[SerializeField]
		float takeDamageDurationInSeconds = 1.0f;

		[SerializeField]
		float takeDamageColorDuration = 1.0f;

		[Header("Take Damage Parameters")]
		[SerializeField]
		AnimationCurve takeDamageCurve;

		[SerializeField]
		AnimationCurve takeDamageColorCurve;

		[SerializeField]
		private Color takeDamageColor = Color.red;

		[Header("playAnimation")]
		[SerializeField]
		private bool performPlayAnimation;

		[SerializeField]
		private float playAnimationDuration = 0.25f;

		[SerializeField]
		AnimationCurve playAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

		[SerializeField]
		private WiggleElement wiggleElement;

		[SerializeField, Space(8)]
		private TraitIconController traitIcons;

		[Header("Wide")]
		[SerializeField]
		private GameObject damageTakenParent;

		[SerializeField]
		private Text damageTaken;

		[SerializeField]
		private GameObject healReceivedParent;

		[SerializeField]
		private Text healReceived;

		[SerializeField]
		private Image healthBarGreen;

		[SerializeField]
		private Image healthBarRed;

		[SerializeField]
		private Text healthText;

		#endregion

		#region Private Variables

		BattlePresenter _battlePresenter;
		BattleControllerBase _battleController;

		Vector3 _defaultAnimatorPosition;
		Quaternion _defaultAnimatorRotation;
		Vector3 _defaultAnimatorScale;

		GrayscaleShader _grayscaleShader;

		// These coroutines allow us to interrupt their animations immediately to perform new ones
		IEnumerator _receiveHealAnimationCoroutine;
		IEnumerator _takeDamageAnimationCoroutine;
		IEnumerator _killCardAnimationCoroutine;
		IEnumerator _playCardCoroutine;
		IEnumerator _stunAnimation;
		/// <summary>
		/// Starts true, but PlayCard overwrites it; when it is false, Update neither advances the
		/// grayscale progress nor anticipates attacks.
		/// </summary>
		bool _attackTimerRunning = true;
		bool _isOpponentCard = false;
		/// <summary>
		/// Set once per attack cycle when the anticipation trigger fires, and cleared by
		/// DoDamageAnimation or ResetAnimation.
		/// </summary>
		bool _anticipatingAttack;

		#endregion

		public void FirePlayAnimationFinishedEvent()
		{
			EventTools.Fire(PlayAnimationFinishedEvent, this);
		}

		public BattleCard Card { get; private set; }

		public TraitIconController TraitIcons
		{
			get { return traitIcons; }
		}

		#region Unity Lifecycle

		void Awake()
		{
			// The grayscale effect drives the second material slot of grayScaleImage.
			_grayscaleShader = new GrayscaleShader(grayScaleImage.materials[1]);
		}

		protected void Start()
		{
			// The animator transform is captured here so ResetAnimatorTransform can undo any
			// movement the animations leave behind.
			_defaultAnimatorPosition = animator.transform.position;
			_defaultAnimatorRotation = animator.transform.rotation;
			_defaultAnimatorScale = animator.transform.localScale;

			_grayscaleShader.SetOffsets(Constants.CardFullpriteRect);
			_grayscaleShader.SetDarken(true);

			// Cards start hidden; SetData reactivates the object when a card is played.
			gameObject.SetActive(false);
		}

		protected void Update()
		{
			if (Card == null || !_attackTimerRunning)
			{
				return;
			}

			// Progress is refreshed even while paused. For example, 1.5 of 3 deployment seconds
			// gives 0.5, and after deployment the value switches to the attack-cooldown fraction.
			_grayscaleShader.SetProgress(IsDeploying() ? GetDeployTimerAmount() : GetAttackTimerAmount());

			if (_battleController.IsPaused)
			{
				return;
			}

			float totalDuration = IsDeploying() ? Card.DeploymentDurationInSeconds : Card.AttackCooldownDurationInSeconds;
			float currentDuration = IsDeploying() ? Card.SecondsSinceDeployment : Card.SecondsSinceLastAttack;

			float timeToReady = totalDuration - currentDuration;

			// With a 3 second cooldown and 2.6 seconds elapsed, timeToReady is 0.4, which is
			// within 0.5, so the trigger fires once and not again until the flag is cleared.
			if (!_anticipatingAttack && timeToReady <= AnticipateAttackAnimationSeconds)
			{
				_anticipatingAttack = true;
				animator.SetTrigger(AnticipateAttackTrigger);
			}
		}

		#endregion // Unity Lifecycle

		public void Init(BattlePresenter presenter, BattleControllerBase controller)
		{
			_battlePresenter = presenter;
			_battleController = controller;
		}

		public void LookLikeOpponentCard()
		{
			_isOpponentCard = true;
		}

		public void PlayCard(BattleCard card, Texture wideTexture, bool cardCanAttack)
		{
			// Every running routine is stopped first, and its end handler restores what is shown.
			// The kill routine's handler calls SetData(null), so it must run before SetData below,
			// or it would clear the new card.
			StopDamageRoutineIfNecessary();
			StopReceiveHealRoutineIfNecessary();
			StopStunRoutineIfNecessary();
			StopKillRoutineIfNecessary();
			StopPlayCardRoutineIfNecessary();

			SetData(card, wideTexture);
			// A card that cannot attack keeps a frozen grayscale and never anticipates attacks.
			_attackTimerRunning = cardCanAttack;
			ResetAnimation();

			animator.SetTrigger(PlayCardTrigger);
			if (performPlayAnimation)
			{
				StartCoroutine(_playCardCoroutine = PlayCardAnimation());
			}

			AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardMoved);
		}

		public void TakeDamage(float damage)
		{
			StopDamageRoutineIfNecessary();

			// The text and the bar target read Card.CurrentHealth, so the model must already hold
			// the post-damage value. The damage itself is only displayed, as a minus sign followed
			// by its whole number.
			TextLocalizer.SetOriginalText(healthText, Localization.Integer((int)Card.CurrentHealth));
			TextLocalizer.SetOriginalText(damageTaken, Localization.Format("-{0}", Localization.Integer((int)damage)));

			damageTakenParent.gameObject.SetActive(true);

			StartCoroutine(_takeDamageAnimationCoroutine = TakeDamageAnimation());

			animator.SetTrigger(TakeDamageTrigger);
			AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardIsHit);
		}

		public void DoDamageAnimation()
		{
			// The attack trigger only follows an anticipation played in this cycle; the sound
			// plays either way.
			if (_anticipatingAttack)
			{
                _anticipatingAttack = false;
                animator.SetTrigger(DoDamageTrigger);
            }

			AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardAttack);
        }

        public void DoStrikeBackAnimation()
        {
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardAttack);
        }

		public void KillCard()
		{
			StopDamageRoutineIfNecessary();
			StopReceiveHealRoutineIfNecessary();
			StopStunRoutineIfNecessary();
			// After the death animation time, KillCardAnimation calls SetData(null), which hides
			// this object and clears Card.
			ResetAnimation();
			
			animator.SetTrigger(KillCardTrigger);
			vfx.Kill();

			StartCoroutine(_killCardAnimationCoroutine = KillCardAnimation());
		}

		public void ReceiveHeal(float healAmount)
		{
			vfx.ReceiveHeal();
			StopReceiveHealRoutineIfNecessary();
			// The amount is truncated to a whole number and placed into the localized plus format.
			TextLocalizer.SetOriginalText(healReceived, Localization.Format(Localization.Key("plus"),
				Localization.Integer((int)healAmount)));

			healReceivedParent.gameObject.SetActive(true);

			StartCoroutine(_receiveHealAnimationCoroutine = ReceiveHealAnimation());
		}

		public void ReceiveStun(float duration)
		{
			StopStunRoutineIfNecessary();
			
			StartCoroutine(_stunAnimation = EnableForSeconds(wiggleElement, duration));

			vfx.ReceiveStun(duration);
		}

		public void ReceivePoison(float duration)
		{
			vfx.ReceivePoison(duration);
        }

        public void ReceiveRecurringEffect(MELROREN.Properties.CardProperties.Trait trait)
        {
            vfx.ReceiveRecurringEffect(trait);
        }

		public void GiveHeal(CardProperties.Direction direction)
		{
			vfx.GiveHeal(direction);
		}

		public void UpdateTraitIcons()
		{
			var traits = Card.OriginalCard.Traits;
			// Claimed power is removed from the original card's trait collection before the icons
			// are drawn from it.
			Card.RemoveClaimedPower(traits);
			traitIcons.UpdateTraitIcons(traits);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Empty slots and dead cards ignore clicks instead of opening card info.
			if (Card != null && !Card.IsDead)
			{
				_battlePresenter.ShowInfo(Card.OriginalCard);
			}
		}

		void ResetAnimation()
		{
			// Clearing pending triggers keeps a queued transition from firing on a newly shown or
			// dying card.
			animator.ResetTrigger(DoDamageTrigger);
			animator.ResetTrigger(TakeDamageTrigger);
			animator.ResetTrigger(AnticipateAttackTrigger);
			animator.ResetTrigger(KillCardTrigger);
			animator.ResetTrigger(PlayCardTrigger);
			_anticipatingAttack = false;
		}
		
		void SetData(BattleCard data, Texture wideTexture)
		{
			Card = data;
			
			// A null card hides the object and skips every other update.
			gameObject.SetActive(data != null);

			if (data == null)
			{
				return;
			}

			ResetAnimatorTransform();
			ResetAnimation();
			ResetHealthBar();
			damageTakenParent.gameObject.SetActive(false);
			healReceivedParent.gameObject.SetActive(false);
			
			cardPresenter.SetCard(Card.Properties, wideTexture);
			dissolvingCardPresenter.SetCard(Card.Properties, wideTexture);

			// Opponent cards use the inverted grayscale direction.
			_grayscaleShader.SetInverted(!data.IsPlayerCard);
			TextLocalizer.SetOriginalText(healthText, Localization.Integer((int)Card.CurrentHealth));
			
			var traits = Card.OriginalCard.Traits;
			Card.RemoveClaimedPower(traits);
			traitIcons.Initialize(Card.Properties, Card.Level, _isOpponentCard);
		}

		void ResetHealthBar()
		{
			// Both bars start equal; for example, 30 of 40 health scales them to 0.75 wide.
			float barFillAmount = Card.CurrentHealth / Card.MaxHealth;
			healthBarGreen.transform.localScale = new Vector3(barFillAmount, 1f, 1f);
			healthBarRed.transform.localScale = new Vector3(barFillAmount, 1f, 1f);
			TextLocalizer.SetOriginalText(healthText, Localization.Integer((int)Card.CurrentHealth));
		}

		void ResetAnimatorTransform()
		{
			animator.transform.position = _defaultAnimatorPosition;
			animator.transform.rotation = _defaultAnimatorRotation;
			animator.transform.localScale = _defaultAnimatorScale;
		}

		bool IsDeploying()
		{
			// A card counts as deploying until its deployment time has fully elapsed, after which
			// the attack cooldown takes over.
			return (Card.SecondsSinceDeployment < Card.DeploymentDurationInSeconds);
		}

		float GetDeployTimerAmount()
		{
			return Card.SecondsSinceDeployment / Card.DeploymentDurationInSeconds;
		}

		float GetAttackTimerAmount()
		{
			return Card.SecondsSinceLastAttack / Card.AttackCooldownDurationInSeconds;
		}

		IEnumerator ReceiveHealAnimation()
		{
			yield return new WaitForSeconds(1.2f);
			EndOfReceiveHealRoutine();
		}

		IEnumerator TakeDamageAnimation()
		{
			// The green bar snaps to the new health at once while the red bar shrinks from its old
			// width behind it. For example, going from 40 to 30 of 40 health moves the red bar
			// from 1.0 to 0.75.
			var sourceScale = healthBarRed.transform.localScale.x;
			var destinationScale = Card.CurrentHealth / Card.MaxHealth;
			healthBarGreen.transform.localScale = new Vector3(destinationScale, 1f, 1f);
			
			var elapsedTime = 0f;

			// The loop lasts for the longer of the bar and colour durations, so the shorter one's
			// curve is evaluated past 1 for the remaining frames.
			while (elapsedTime < takeDamageDurationInSeconds || elapsedTime < takeDamageColorDuration)
			{
				elapsedTime += Time.deltaTime;

				var barTime = elapsedTime / takeDamageDurationInSeconds;
				var colorTime = elapsedTime / takeDamageColorDuration;

				healthBarRed.transform.localScale = new Vector3(Mathf.Lerp(sourceScale, destinationScale, takeDamageCurve.Evaluate(barTime)), 1f, 1f);
				cardPresenter.SetColor(Color.Lerp(Color.white, takeDamageColor, takeDamageColorCurve.Evaluate(colorTime)));

				yield return null;
			}

			// The end state is set exactly, since the last frame may stop short of the curve's
			// end; EndOfTakeDamageRoutine resets the colour.
			healthBarRed.transform.localScale = healthBarGreen.transform.localScale;
			EndOfTakeDamageRoutine();
		}

		IEnumerator KillCardAnimation()
		{
			yield return new WaitForSeconds(Constants.BattleCardDeathAnimationTimeInSeconds);
			EndOfKillCardRoutine();
		}

		IEnumerator PlayCardAnimation()
		{
			// The card drops in from two units above and from halfway toward x = 0; a card at x =
			// 4 starts at x = 2.
			var start = this.transform.position + (Vector3.up * 2) + (Vector3.left * transform.position.x * 0.5f);
			var end = this.transform.position;

			var diff = end - start;

			var startTime = Time.time;
			var endTime = startTime + playAnimationDuration;
			// Uses scaled game time. PlayAnimationFinishedEvent fires only when the routine runs
			// to its end, not when PlayCard stops it.
			while (Time.time < endTime)
			{
				var t = (Time.time - startTime) / (endTime - startTime);

				transform.position = start + (playAnimationCurve.Evaluate(t) * diff);
				yield return null;
			}

			transform.position = end;
			FirePlayAnimationFinishedEvent();
		}

		IEnumerator EnableForSeconds(MonoBehaviour component, float duration)
		{
			// Finishing normally only disables the component; EndOfStunAnimationRoutine and
			// vfx.StopStun run only when the routine is stopped early.
			component.enabled = true;
			yield return new WaitForSeconds(duration);
			component.enabled = false;
		}

		void EndOfTakeDamageRoutine()
		{
			_takeDamageAnimationCoroutine = null;
			damageTakenParent.gameObject.SetActive(false);
			cardPresenter.SetColor(Color.white);
		}

		void EndOfReceiveHealRoutine()
		{
			_receiveHealAnimationCoroutine = null;
			healReceivedParent.gameObject.SetActive(false);
		}

		void EndOfStunAnimationRoutine()
		{
			_stunAnimation = null;
			wiggleElement.enabled = false;
			vfx.StopStun();
		}

		void EndOfKillCardRoutine()
		{
			_killCardAnimationCoroutine = null;
			// Clears Card and deactivates the object, which ends Update work for this card.
			SetData(null, null);
		}

		void StopDamageRoutineIfNecessary()
		{
			StopIfNecessary(_takeDamageAnimationCoroutine, EndOfTakeDamageRoutine);
		}

		void StopReceiveHealRoutineIfNecessary()
		{
			StopIfNecessary(_receiveHealAnimationCoroutine, EndOfReceiveHealRoutine);
		}

		void StopStunRoutineIfNecessary()
		{
			StopIfNecessary(_stunAnimation, EndOfStunAnimationRoutine);
		}

		void StopKillRoutineIfNecessary()
		{
			StopIfNecessary(_killCardAnimationCoroutine, EndOfKillCardRoutine);
		}

		void StopPlayCardRoutineIfNecessary()
		{
			StopIfNecessary(_playCardCoroutine);
		}

		/// <summary>
		/// Any stored non-null enumerator is treated as running. StopCoroutine accepts it because
		/// the same instance was passed to StartCoroutine, and the end handler runs afterwards.
		/// </summary>
		void StopIfNecessary(IEnumerator coroutine, System.Action onStopCoroutine = null)
		{
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
				EventTools.Fire(onStopCoroutine);
			}
		}
	}
}
