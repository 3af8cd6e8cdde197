/*
 * Pause menu shown during a battle, offering restart, give up and close. Any path that hides it
 * resumes the battle through OnDisable. Restart and give up therefore hide it, pause the battle
 * again and ask for confirmation. Answering no shows the pause menu again.
 */
using UnityEngine;
using IXBERO.AlertSystem;
using MELROREN.Controller;
using IXBERO.Localization;

namespace MELROREN.UI {
    public class BattlePauseAlert : Alert {
        [SerializeField] private GameObject restartButton;

        private BattleControllerRegular _battleController;

        public void Init(MELROREN.Controller.BattleControllerRegular battle)
        {
            _battleController = battle;
            // Restart is hidden for PvP battle controllers.
            restartButton.SetActive(!(_battleController is BattleControllerPvp));
        }

        protected override void OnDisable() {
            base.OnDisable();
            // Runs whenever the alert is disabled, including when it is hidden before a
            // confirmation; the confirmation callbacks pause again.
            _battleController.Play();
        }

        public void OnRestartButtonClick()
        {
            // Copied into a local so the lambda calls the controller captured now, not the field
            // read later.
            BattleControllerBase battleController = _battleController;
            AlertController.Instance.ShowAfterOthers<GenericAlert>((alert) => {
                battleController.Pause();
                alert.LookLikeYesNoAlert(Localization.Key("restart_are_you_sure"), Restart, Unhide);
            });
            Hide();
        }

        public void OnGiveUpButtonClick()
        {
            BattleControllerBase battleController = _battleController;
            AlertController.Instance.ShowAfterOthers<GenericAlert>((alert) => {
                battleController.Pause();
                alert.LookLikeYesNoAlert(Localization.Key("give_up_are_you_sure"), GiveUp, Unhide);
            });
            Hide();
        }

        public void OnCloseButtonClick() {
            Hide();
        }

        private void Unhide() {
            // Declining a confirmation brings the pause menu back after any queued alerts.
            AlertController.Instance.ShowAfterOthers<BattlePauseAlert>();
        }

        private void GiveUp() {
            Hide();
            _battleController.PlayerGivesUp();
        }

        private void Restart() {
            Hide();
            _battleController.PlayerRestarts();
        }
    }
}
