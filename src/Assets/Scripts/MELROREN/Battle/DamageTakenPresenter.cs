/*
 * Shows a localized "-N" damage number for a set time and then hides it. OnDamageTaken cancels any
 * running hide timer, rewrites the text, shows the object and starts a new timer, so each new hit
 * gets the full duration. HealthBarPresenter reads TakeDamageDurationInSeconds so that its bar
 * drain lasts as long as the number is visible.
 */
using IXBERO.Localization;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.MELROREN.Battle
{
    public class DamageTakenPresenter : MonoBehaviour
    {
        [SerializeField]
        private Text damageText = null;

        public float TakeDamageDurationInSeconds { get { return this.takeDamageDurationInSeconds; } }
        [SerializeField]
        private float takeDamageDurationInSeconds = 1.0f;

        private IEnumerator _takeDamageCoroutine;

        public void Initialize()
        {
            this.gameObject.SetActive(false);
        }

        public void OnDamageTaken(int damage)
        {
            this.StopTakeDamageRoutine();
            this.damageText.SetOriginalText(Localization.Format("-{0}", Localization.Integer(damage)));
            // The object has to be active before the next line, because Unity refuses to start a
            // coroutine on an inactive GameObject.
            this.gameObject.SetActive(true);
            this.StartCoroutine(this._takeDamageCoroutine = this.TakeDamageAnimation());
        }

        private void StopTakeDamageRoutine()
        {
            this.gameObject.SetActive(false);
            if (this._takeDamageCoroutine != null)
            {
                this.StopCoroutine(this._takeDamageCoroutine);
            }
        }

        private IEnumerator TakeDamageAnimation()
        {
            yield return new WaitForSeconds(this.takeDamageDurationInSeconds);

            this.gameObject.SetActive(false);
        }
    }
}
