/*
 * Animates a player's health display: a fill bar and a drain bar scaled on x to CurrentHealth /
 * MaxHealth, a health number, a heart-beat animator and per-column damage numbers. Initialize
 * starts an intro that empties both bars, waits, and then grows them to the health ratio; any
 * damage or healing stops that intro. On damage, the fill jumps to the new ratio while the drain
 * slides down behind it to show the lost amount, and the matching column's DamageTakenPresenter
 * shows the number. Healing sets both bars at once with no animation.
 */
using Assets.Scripts.MELROREN.Battle;
using IXBERO.Localization;
using System.Collections;
using MELROREN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.Battle
{
    public class HealthBarPresenter : MonoBehaviour
    {
        [SerializeField]
        private Text text = null;
        [SerializeField]
        private Transform barFill = null;
        [SerializeField]
        private Transform barDrain = null;
        [SerializeField]
        private AnimationCurve takeDamageCurve = null;
        [SerializeField]
        private DamageTakenPresenter[] damageTakenPresenters = null;
        /// <summary>
        /// A health ratio at or below this value, but above fastBeatHealthThreshold, selects the
        /// slow beat; the default 0.2 means 20% of max health.
        /// </summary>
        [SerializeField]
        private float slowBeatHealthThreshold = 0.2f;
        /// <summary>
        /// UpdateHeartBeat checks this value first, so if it were set above slowBeatHealthThreshold
        /// the slow beat could never be chosen.
        /// </summary>
        [SerializeField]
        private float fastBeatHealthThreshold = 0.1f;

        [Header("Heart Icon")]
        [SerializeField]
        private Animator heartBeatAnimation = null;

        [Header("Optional")]
        [SerializeField, Tooltip("Set to 'None' to disable the shake animation.")]
        private Animator shakeAnimation = null;

        private const string ShakeTrigger = "Shake";

        private BattlePlayer _player;
        private IEnumerator _takeDamageAnimationCoroutine;

        private const float InitializeAnimationDuration = 2.0f;
        private IEnumerator _initializeAnimation;

        public void Initialize(BattlePlayer player)
        {
            this._player = player;
            this.UpdateHeartBeat();
            // The ratio is computed now and passed in, so the intro grows to the health at
            // initialization, while the final text shows the health current when the intro ends.
            this.StartCoroutine(this._initializeAnimation = this.InitializeAnimation(this._player.CurrentHealth / this._player.MaxHealth));

            // Hides every damage number until its column takes a hit.
            for (int i = 0; i < this.damageTakenPresenters.Length; i++)
            {
                this.damageTakenPresenters[i].Initialize();
            }
        }

        public void OnDamageTaken(int damage, int column)
        {
            this.TryStopInitializeAnimation();

            if (column < 0 || column >= this.damageTakenPresenters.Length)
            {
                Debug.LogWarningFormat("A healthbar is taking damage in the non-existing attack column {0}, only {1} attack columns are defined", column, this.damageTakenPresenters.Length);
                // Out-of-range columns are clamped instead of rejected: with three presenters,
                // column 5 becomes 2 and column -1 becomes 0.
                column = Mathf.Max(0, Mathf.Min(column, this.damageTakenPresenters.Length - 1));
            }

            var damageTakenPresenter = this.damageTakenPresenters[column];
            damageTakenPresenter.OnDamageTaken(damage);

            // A running drain is stopped first, and the new drain starts from wherever barDrain
            // was left, so quick hits chain without a jump.
            this.StopTakeDamageRoutine();
            // The drain takes its duration from the chosen column's presenter, so the bar finishes
            // sliding just as that number disappears.
            this.StartCoroutine(this._takeDamageAnimationCoroutine = this.TakeDamageAnimation(damageTakenPresenter.TakeDamageDurationInSeconds));
            this.UpdateHeartBeat();

            if (this.shakeAnimation != null)
            {
                this.shakeAnimation.SetTrigger(ShakeTrigger);
            }
        }

        public void OnHealthAdded()
        {
            // Both animations are stopped so neither overwrites the scales set here; giving both
            // bars the same scale leaves no drained gap.
            this.StopTakeDamageRoutine();
            this.TryStopInitializeAnimation();
            var scale = new Vector3(this._player.CurrentHealth / this._player.MaxHealth, 1, 1);

            //the player can not overheal, otherwise displaying e.g. 'amount-of-damage-taken' would be weird: 'player.AddHealth()'
            this.barFill.localScale = scale;
            this.barDrain.localScale = scale;

            this.UpdateHealth(this._player.CurrentHealth);
            this.UpdateHeartBeat();
        }

        /// <summary>
        /// Exactly one trigger is set and the other two are reset, so a trigger left pending from
        /// an earlier call can't switch to a wrong state later. With the defaults 0.1 and 0.2, a
        /// ratio of 0.05 picks FastBeat, 0.15 picks SlowBeat and 0.5 picks NoBeat. Without an
        /// animator nothing happens.
        /// </summary>
        private void UpdateHeartBeat()
        {
            if (this.heartBeatAnimation != null)
            {
                var currentRatio = this._player.CurrentHealth / this._player.MaxHealth;
                if (currentRatio <= this.fastBeatHealthThreshold)
                {
                    this.heartBeatAnimation.SetTrigger("FastBeat");
                    this.heartBeatAnimation.ResetTrigger("NoBeat");
                    this.heartBeatAnimation.ResetTrigger("SlowBeat");
                }
                else if (currentRatio <= this.slowBeatHealthThreshold)
                {
                    this.heartBeatAnimation.SetTrigger("SlowBeat");
                    this.heartBeatAnimation.ResetTrigger("NoBeat");
                    this.heartBeatAnimation.ResetTrigger("FastBeat");
                }
                else
                {
                    this.heartBeatAnimation.SetTrigger("NoBeat");
                    this.heartBeatAnimation.ResetTrigger("SlowBeat");
                    this.heartBeatAnimation.ResetTrigger("FastBeat");
                }
            }
        }

        private void UpdateHealth(float currentHealth)
        {
            // Health is cast to int before formatting, so 12.9 is shown as 12.
            this.text.SetOriginalText(((int)currentHealth).Integer());
        }

        private void StopTakeDamageRoutine()
        {
            if (this._takeDamageAnimationCoroutine != null)
            {
                this.StopCoroutine(this._takeDamageAnimationCoroutine);
                this._takeDamageAnimationCoroutine = null;
            }
        }

        private void TryStopInitializeAnimation()
        {
            if (this._initializeAnimation != null)
            {
                this.StopCoroutine(this._initializeAnimation);
            }
        }

        /// <summary>
        /// The fill and the text jump to the new health at once; only the drain is animated. For
        /// example, with the drain at 0.8 and health now at 0.5, the fill shows 0.5 immediately and
        /// the drain slides from 0.8 to 0.5 along takeDamageCurve.
        /// </summary>
        private IEnumerator TakeDamageAnimation(float takeDamageDurationInSeconds)
        {
            var sourceScale = this.barDrain.transform.localScale;

            var destinationScale = new Vector3(this._player.CurrentHealth / this._player.MaxHealth, 1, 1);
            this.barFill.transform.localScale = destinationScale;
            this.UpdateHealth(this._player.CurrentHealth);

            float elapsedTime = 0.0f;
            while (elapsedTime < takeDamageDurationInSeconds)
            {
                elapsedTime += Time.deltaTime;
                var time = elapsedTime / takeDamageDurationInSeconds;
                var scale = this.barDrain.transform.localScale;
                scale.x = Mathf.Lerp(sourceScale.x, destinationScale.x, this.takeDamageCurve.Evaluate(time));
                this.barDrain.transform.localScale = scale;
                yield return null;
            }
            // After the loop the drain is set exactly to the fill's x, because the last step's
            // time can overshoot 1 and the curve value need not land on the target.
            var endScale = this.barDrain.transform.localScale;
            endScale.x = this.barFill.transform.localScale.x;
            this.barDrain.transform.localScale = endScale;

            // Cleared so StopTakeDamageRoutine can tell that no drain is running.
            this._takeDamageAnimationCoroutine = null;
        }

        private IEnumerator InitializeAnimation(float healthPercentage)
        {
            // Both bars and the number start at zero and stay there for
            // InitializeAnimationDuration before they grow.
            var scale = this.barFill.localScale;
            scale.x = 0.0f;
            this.barFill.localScale = scale;
            this.barDrain.localScale = scale;
            this.UpdateHealth(0.0f);

            yield return new WaitForSeconds(InitializeAnimationDuration);

            float time = 0.0f;
            while (time < InitializeAnimationDuration)
            {
                time += Time.deltaTime;
                // The fill grows linearly to the health ratio. For example, at 70% health and 1
                // second in, the bar is at 0.35 and the text at 35% of max health.
                var percentage = Mathf.Clamp01(time / InitializeAnimationDuration * healthPercentage);
                scale.x = percentage;
                this.barFill.localScale = scale;
                this.barDrain.localScale = scale;
                this.UpdateHealth(this._player.MaxHealth * percentage);
                yield return null;
            }
            // The final values are set directly, so the bar ends exactly at the ratio and the text
            // shows the actual current health.
            scale.x = healthPercentage;
            this.barFill.localScale = scale;
            this.barDrain.localScale = scale;
            this.UpdateHealth(this._player.CurrentHealth);
        }
    }
}
