/*
 * Limits the leaderboard to logged-in users and toggles a please-log-in object otherwise. Login,
 * registration and logout events re-run UpdateLeaderboard while the tab is shown. A guest
 * therefore gets cleared rows plus the prompt instead of a fetch.
 */
using IXBERO.AlertSystem;
using UnityEngine;

namespace MELROREN.UI
{
	public class LogInLeaderboardView : LeaderboardView
	{
	    [SerializeField] private GameObject pleaseLogInText;

		protected override void OnEnable()
		{
		    base.OnEnable();

		    Authenticator.LoggedInEvent += OnLoginChanged;
		    Authenticator.RegisteredEvent += OnLoginChanged;
		    Authenticator.LoggedOutEvent += OnLoginChanged;
		}

		protected override void OnDisable()
		{
		    base.OnDisable();

		    Authenticator.LoggedInEvent -= OnLoginChanged;
		    Authenticator.RegisteredEvent -= OnLoginChanged;
		    Authenticator.LoggedOutEvent -= OnLoginChanged;
		}

		protected override bool ShouldPresentLeaderboard()
		{
		    return base.ShouldPresentLeaderboard() && Authenticator.IsLoggedIn;
		}

		protected override void OnEntriesSet()
		{
		    ShowPleaseLogInText(!Authenticator.IsLoggedIn);
		}

		protected override void OnEntriesCleared()
		{
		    // The prompt appears only while the tab is shown and nobody is logged in, so hiding
		    // the tab also hides the prompt.
		    ShowPleaseLogInText(IsShown && !Authenticator.IsLoggedIn);
		}

		public void OnLoginClicked()
		{
			AlertController.Instance.Show<ALDEFENLoginAlert>(null, null);
		}

		private void ShowPleaseLogInText(bool show)
		{
			pleaseLogInText.SetActive(show);
		}

		private void OnLoginChanged()
		{
			if (IsShown)
			{
				UpdateLeaderboard();
			}
		}
	}
}
