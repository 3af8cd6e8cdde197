/*
 * Toggles a regular battle's pause state and shows or hides the pause alert to match.
 */
using IXBERO.AlertSystem;
using MELROREN.UI;
using UnityEngine;

namespace MELROREN.Battle
{
    public class PauseButton : MonoBehaviour
    {
        private Controller.BattleControllerRegular _battleController;

        public void OnClicked()
        {
            TogglePause();
        }

        /// <summary>
        /// Hides the button unless the controller is a BattleControllerRegular, so clicks only
        /// reach TogglePause with a usable controller.
        /// </summary>
        public void SetBattleController(Controller.BattleControllerBase battleController)
        {
            _battleController = battleController as Controller.BattleControllerRegular;

            gameObject.SetActive(_battleController != null);
        }

        private void TogglePause()
        {
            // Resuming hides the pause alert; pausing shows it, initialized with the same
            // controller.
            if (_battleController.IsPaused)
            {
                _battleController.Play();
                AlertController.Instance.Hide(AlertController.Instance.GetAlert<BattlePauseAlert>());
            }
            else
            {
                _battleController.Pause();
                AlertController.Instance.Show<BattlePauseAlert>(alert => alert.Init(_battleController));
            }
        }
    }
}
