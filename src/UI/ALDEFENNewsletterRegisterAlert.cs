using System.Collections.Generic;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Webservice;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    /// <summary>
    /// Newsletter sign-up: the entered e-mail address is sent to the web service as player data
    /// of this device's user; the alert hides once the service accepted it.
    /// </summary>
    public class ALDEFENNewsletterRegisterAlert : Alert
    {
        private const string NewsletterEmailField = "newsletter_email";

        [SerializeField] private Text errorText;

        private string _email = string.Empty;
        private bool _busy;

        protected override void OnEnable() {
            base.OnEnable();
            ShowError(false);
        }

        public void OnEmailChanged(string value) {
            _email = value == null ? string.Empty : value.Trim();
        }

        /// <summary>
        /// An address without '@' is refused without sending.
        /// </summary>
        public void OnRegisterClicked() {
            if(_busy) return;
            int at = _email.IndexOf('@');
            if(at <= 0 || at == _email.Length - 1) {
                ShowError(true);
                return;
            }
            _busy = true;
            var data = new Dictionary<string, string>();
            data[NewsletterEmailField] = _email;
            WebClient.Instance.SendPlayerData(data, result => {
                _busy = false;
                if(result.Success) {
                    Hide();
                }
                else {
                    ShowError(true);
                }
            });
        }

        private void ShowError(bool show) {
            if(errorText == null) return;
            errorText.gameObject.SetActive(show);
            if(show) {
                TextLocalizer.SetOriginalText(errorText, Localization.Key("ALDEFEN_ERROR"));
            }
        }
    }
}
