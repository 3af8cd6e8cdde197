/*
 * Runs the PvP lobby. Start checks the server connection and fetches opponents, enables the battle
 * button only when both succeed, and colors the entry cost by whether the player can afford it.
 * The two check coroutines share a spinner, and each waits for the other's stored coroutine before
 * it starts, so their flag and spinner changes do not interleave. A failed check shows an alert
 * that cannot be cancelled or closed; its OK button stops all coroutines and loads the Main scene.
 */
using System.Collections;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	public class PvpSceneController : MonoBehaviour
	{
		/// <summary>
		/// Maximum seconds, in unscaled time, to wait for the connection before the alert.
		/// </summary>
		[SerializeField] private float timeoutInSeconds = 10f;

		[SerializeField] private Text entryCost;

		[SerializeField] private Button battleButton;

		[SerializeField] private GameObject spinner;

		[SerializeField] private Color enoughCoinsColor;

		[SerializeField] private Color notEnoughCoinsColor;

		private Coroutine _internetRoutine;
		private Coroutine _retrieveRoutine;

		private MultiplayerOpponentsController _multiplayer;
		private bool _hasInternet;
		private bool _hasOpponents;

		private GameSparksControllerForever _controller;

		private void Start()
		{
			_multiplayer = RootController.Instance.MultiplayerController;

			ShowSpinner(false);
			UpdateBattleButton();
			CheckInternet();
			RetrieveOpponentsIfNecessary();

			SetEntryCost();
		}

		private GameSparksControllerForever GSController
		{
			get
			{
				if (_controller == null)
				{
					_controller = RootController.Instance.GameSparksControllerForever;
				}
				return _controller;
			}
		}

		public void OnBattleButtonClicked()
		{
			// Checks coins against fresh PvpProperties at click time; having exactly the cost is
			// enough. Coins are spent before StartBattle; otherwise an alert is shown.
			Player player = RootController.Instance.Player;
			PvpProperties pvpProperties = new PvpProperties();
			if (player.Coins >= pvpProperties.EntryCostCoins)
			{
				player.SpendCoins(pvpProperties.EntryCostCoins);
				StartBattle();
			}
			else
			{
				AlertController.Instance.Show<GenericAlert>(alert =>
				{
					alert.LookLikeOkAlert(IXBERO.Localization.Localization.Key("pvp_not_enough_coins"), null);
				});
			}
		}

		public void OnBackButtonClicked()
		{
			RegularLoader.LoadScene("Main");
		}

		private void StartBattle()
		{
			Debug.LogWarning("You're calling StartBattle from an obsolete class. Please don't...");
		}

		private void SetEntryCost()
		{
			PvpProperties pvpProperties = new PvpProperties();
			Player player = RootController.Instance.Player;
			// The color uses the same coins-at-least-cost rule as the click handler; it is set
			// once in Start and not refreshed afterwards.
			entryCost.SetOriginalText((player.Coins >= pvpProperties.EntryCostCoins ? enoughCoinsColor : notEnoughCoinsColor).Colored(pvpProperties.EntryCostCoins.Integer()));
		}

		private void ShowSpinner(bool show)
		{
			spinner.SetActive(show);
		}

		private void UpdateBattleButton()
		{
			// Both flags must be true; each check routine clears its flag when it starts, so the
			// button stays disabled while a check runs.
			battleButton.interactable = _hasInternet && _hasOpponents;
		}

		private void CheckInternet()
		{
			// Stops an earlier check before starting a new one, so only one internet routine is
			// stored at a time.
			if (_internetRoutine != null)
			{
				StopCoroutine(_internetRoutine);
				_internetRoutine = null;
			}
			_internetRoutine = StartCoroutine(CheckInternetRoutine());
		}

		private void RetrieveOpponentsIfNecessary()
		{
			// Players that are already cached skip the server request.
			if (_multiplayer.HasPlayersAvailable)
			{
				_hasOpponents = true;
				UpdateBattleButton();
			}
			else
			{
				if (_retrieveRoutine != null)
				{
					StopCoroutine(_retrieveRoutine);
					_retrieveRoutine = null;
				}
				_retrieveRoutine = StartCoroutine(RetrieveOpponentsRoutine());
			}
		}

		private IEnumerator CheckInternetRoutine()
		{
			if (_retrieveRoutine != null)
			{
				yield return _retrieveRoutine;
			}

			ShowSpinner(true);

			_hasInternet = false;
			UpdateBattleButton();

			float startTime = Time.unscaledTime;
			float endTime = startTime + timeoutInSeconds;

			// Polls each frame until the controller exists and its connection is initialized, or
			// until the timeout; unscaled time keeps the timeout independent of Time.timeScale.
			while ((GSController == null || !GSController.HasInitializedConnection) && Time.unscaledTime < endTime)
			{
				yield return null;
			}

			_hasInternet = (GSController != null && GSController.HasInitializedConnection);

			if (!_hasInternet)
			{
				AlertController.Instance.Show<GenericAlert>(alert =>
				{
					alert.LookLikeOkAlert(IXBERO.Localization.Localization.Key("pvp_requires_internet"), () =>
					{
						StopAllCoroutines();
						RegularLoader.LoadScene("Main");
					});

					alert.Cancellable = false;
					alert.CloseButtonEnabled = false;
				});
			}

			// Cleared before the final update so the opponents routine no longer waits on it.
			_internetRoutine = null;
			UpdateBattleButton();
			ShowSpinner(false);
		}

		private IEnumerator RetrieveOpponentsRoutine()
		{
			if (_internetRoutine != null)
			{
				yield return _internetRoutine;
			}

			ShowSpinner(true);

			_hasOpponents = false;
			UpdateBattleButton();

			bool callSuccess = false;
			bool callDone = false;
			// The callback sets two locals, and the loop polls every frame until it has run.
			_multiplayer.RetrievePlayersFromServer(success =>
			{
				callSuccess = success;
				callDone = true;
			});
			while (!callDone)
			{
				yield return null;
			}
			// Success alone is not enough; the controller must also report players available
			// afterwards.
			_hasOpponents = (_multiplayer.HasPlayersAvailable && callSuccess);

			if (!_hasOpponents)
			{
				AlertController.Instance.Show<GenericAlert>(alert =>
				{
					alert.LookLikeOkAlert(IXBERO.Localization.Localization.Key("pvp_server_unavailable"), () =>
					{
						StopAllCoroutines();
						RegularLoader.LoadScene("Main");
					});

					alert.Cancellable = false;
					alert.CloseButtonEnabled = false;
				});
			}

			_retrieveRoutine = null;
			ShowSpinner(false);
			UpdateBattleButton();
		}
	}
}
