/*
 * Shows a scaled, localized countdown before a battle and then tells the battle controller that
 * the timer has passed. StartTimer launches a coroutine that advances its own clock by frame time
 * and holds still while the controller reports a pause. It shows one number per second and a fight
 * word after the last, and plays a pling on each change, with a higher one at zero. GetScaleVector
 * turns the same clock into a pulse of the text's scale using the two curves.
 */
using UnityEngine;
using MELROREN.Audio;
using MELROREN.Controller;
using UnityEngine.UI;
using IXBERO.Localization;

using System.Collections;

namespace MELROREN.Battle
{
    /// <summary>
    /// Displays a count down for the start of a battle.
    /// </summary>
    public class BattleStartTimerPresenter : MonoBehaviour
    {
        [SerializeField]
        AnimationCurve moveOut;

        [SerializeField]
        AnimationCurve moveIn;

        [SerializeField, Header("References")]
        Text text;

        [SerializeField]
        int counts = 3;

        protected void Awake()
        {
            // The text stays hidden until a countdown actually starts.
            text.gameObject.SetActive(false);
        }

        public void StartTimer(BattleControllerBase battleController)
        {
            StartCoroutine(CountDownRoutine(battleController));
        }

        IEnumerator CountDownRoutine(BattleControllerBase battleController)
        {
            int timeInt = -1;
            float localTime = 0;

            text.gameObject.SetActive(true);
            text.transform.localScale = GetScaleVector(localTime);

            // Runs one second past the count so the fight word gets a full second; with counts = 3
            // the loop spans localTime 0 to 4.
            while (localTime <= counts + 1)
            {
                // Paused frames do not advance localTime, so the countdown resumes where it
                // stopped.
                while (battleController != null && battleController.IsPaused)
                {
                    yield return null;
                }

                // With counts = 3: localTime 0 gives 3, 0.5 gives 3, 1.2 gives 2 and 3.0 gives 0;
                // because timeInt starts at -1, the first frame always plays a sound.
                var newTimeInt = Mathf.CeilToInt(counts - localTime);

                if (newTimeInt != timeInt)
                {
                    if (newTimeInt == 0)
                    {
                        PlayHigherSound();
                    }
                    else
                    {
                        PlaySound();
                    }
                }

                timeInt = newTimeInt;

                if (localTime < counts)
                {
                    TextLocalizer.SetOriginalText(text, Localization.Integer(timeInt));
                }
                else
                {
                    TextLocalizer.SetOriginalText(text, Localization.Key("fight_imperative_verb"));
                }
                text.transform.localScale = GetScaleVector(localTime);

                localTime += Time.deltaTime;
                yield return null;
            }
            text.gameObject.SetActive(false);

            battleController.OnTimerPassed();
        }

        Vector3 GetScaleVector(float localTime)
        {
            float inTime = moveIn.keys[moveIn.length - 1].time;
            float outTime = moveOut.keys[moveOut.length - 1].time;
            float totalTime = (counts + 1) * inTime + outTime;

            if (localTime <= 0 || localTime >= totalTime)
            {
                return Vector3.zero;
            }
            // Each second of the clock is split in half: the first half plays moveIn at modulus
            // times its length and the second half plays moveOut. For example, localTime 2.25
            // evaluates moveIn at a quarter of its last key time.
            var modulus = localTime % 1;

            AnimationCurve animationCurve;
            float timeToUse;

            if (modulus < 0.5f)
            {
                animationCurve = moveIn;
                timeToUse = modulus * inTime;
            }
            else
            {
                animationCurve = moveOut;
                timeToUse = modulus * outTime;
            }

            var scale = animationCurve.Evaluate(timeToUse);

            return Vector3.one * scale;
        }

        void PlaySound()
        {
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.BattleCountDownPling);
        }

        void PlayHigherSound()
        {
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.BattleCountDownHighPling);
        }
    }
}
