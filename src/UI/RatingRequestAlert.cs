using IXBERO.AlertSystem;
using UnityEngine;

namespace MELROREN.UI
{
    /// <summary>
    /// Asks the player to rate the game in the store. It is offered on every
    /// AttemptsBetweenRequests-th attempt until the player rates the game or declines for good.
    /// </summary>
    public class RatingRequestAlert : Alert
    {
        private const string AnsweredKey = "RatingRequest.Answered";
        private const string AttemptsKey = "RatingRequest.Attempts";
        private const int AttemptsBetweenRequests = 5;

        public static void AttemptToShowPopup()
        {
            if (!AlertController.IsAvailable || PlayerPrefs.GetInt(AnsweredKey, 0) == 1)
            {
                return;
            }

            int attempts = PlayerPrefs.GetInt(AttemptsKey, 0) + 1;
            if (attempts < AttemptsBetweenRequests)
            {
                PlayerPrefs.SetInt(AttemptsKey, attempts);
                return;
            }

            PlayerPrefs.SetInt(AttemptsKey, 0);
            AlertController.Instance.Show<RatingRequestAlert>();
        }

        public void OnRateClicked()
        {
            SetAnswered();
            Application.OpenURL(Constants.AppStoreURL);
            Hide();
        }

        public void OnLaterClicked()
        {
            Hide();
        }

        public void OnNeverClicked()
        {
            SetAnswered();
            Hide();
        }

        private static void SetAnswered()
        {
            PlayerPrefs.SetInt(AnsweredKey, 1);
        }
    }
}
