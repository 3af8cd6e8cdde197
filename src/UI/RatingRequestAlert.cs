using System;
using IXBERO.AlertSystem;
using MELROREN.Controller;
using UnityEngine;

namespace MELROREN.UI
{
    /// <summary>
    /// Asks the player to rate the game in the store, when RateGameController allows it. Showing it
    /// records the time asked and consumes the server's tokens; rating the game or declining for
    /// good ends the asking.
    /// </summary>
    public class RatingRequestAlert : Alert
    {
        public static void AttemptToShowPopup()
        {
            RateGameController rateGame = RootController.Instance.RateGameController;
            if (!AlertController.IsAvailable || !rateGame.MayShowRatingPopup())
            {
                return;
            }

            rateGame.LastTimeRatingAsked = DateTime.UtcNow;
            rateGame.ConsumeAllTokens();
            AlertController.Instance.Show<RatingRequestAlert>();
        }

        public void OnRateClicked()
        {
            RootController.Instance.RateGameController.HasGivenRating = true;
            Application.OpenURL(Constants.AppStoreURL);
            Hide();
        }

        public void OnLaterClicked()
        {
            Hide();
        }

        public void OnNeverClicked()
        {
            RootController.Instance.RateGameController.HasGivenRating = true;
            Hide();
        }
    }
}
