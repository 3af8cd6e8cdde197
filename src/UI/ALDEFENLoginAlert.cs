using GameSparks;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.GameSparks;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    /// <summary>
    /// Log-in and registration dialog for the online account. The input fields report their
    /// text through the On...Changed handlers; a successful log-in or registration hides the
    /// alert, and the authenticator raises LoggedInEvent (and RegisteredEvent).
    /// </summary>
    public class ALDEFENLoginAlert : Alert
    {
        [SerializeField] private GameObject displayNameRoot;
        [SerializeField] private Text errorText;

        private string _displayName = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;
        private bool _busy;

        private GameSparksAuthenticator Authenticator
        {
            get { return RootController.Instance.GameSparksControllerForever.Authenticator; }
        }

        protected override void OnEnable() {
            base.OnEnable();
            ShowError(null);
        }

        public void OnDisplayNameChanged(string value) {
            _displayName = value ?? string.Empty;
        }

        public void OnUserNameChanged(string value) {
            _userName = value ?? string.Empty;
        }

        public void OnPasswordChanged(string value) {
            _password = value ?? string.Empty;
        }

        /// <summary>
        /// Logs in with the entered user name and password. Empty fields send nothing.
        /// </summary>
        public void OnLoginClicked() {
            if(_busy) return;
            if(_userName.Length == 0 || _password.Length == 0) {
                ShowError("ALDEFEN_ERROR");
                return;
            }
            _busy = true;
            Authenticator.Login(_userName, _password, OnResult);
        }

        /// <summary>
        /// Creates the account; the display name falls back to the user name when left empty.
        /// </summary>
        public void OnRegisterClicked() {
            if(_busy) return;
            if(_userName.Length == 0 || _password.Length == 0) {
                ShowError("ALDEFEN_ERROR");
                return;
            }
            _busy = true;
            string displayName = _displayName.Length > 0 ? _displayName : _userName;
            Authenticator.Register(displayName, _userName, _password, OnResult);
        }

        private void OnResult(GameSparksControllerBase.Result result) {
            _busy = false;
            if(result.Success) {
                Hide();
                return;
            }
            // A missing connection has its own message; a taken name or wrong details stay
            // the general error, so the alert stays open for another try.
            ShowError(result.Error == GSError.NoConnection ? "pvp_requires_internet" : "ALDEFEN_ERROR");
        }

        private void ShowError(string key) {
            if(errorText == null) return;
            errorText.gameObject.SetActive(key != null);
            if(key != null) {
                TextLocalizer.SetOriginalText(errorText, Localization.Key(key));
            }
        }
    }
}
