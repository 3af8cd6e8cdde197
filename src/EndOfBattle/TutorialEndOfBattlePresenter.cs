using MELROREN.Controller;
using MELROREN.SceneLoading;
using UnityEngine;

namespace MELROREN.EndOfBattle {
    /// <summary>
    /// Same choice of end screen as story battles, but on leaving it may start the battle tutorial
    /// instead of going to Main.
    /// </summary>
    public class TutorialEndOfBattlePresenter : RegularEndOfBattlePresenter {
        public override void LeaveBattleScene() {
            // The base class may already have called LoadScene with Main or WorldMap before one of
            // the loads below is requested.
            base.LeaveBattleScene();

            var tutorialController = RootController.Instance.TutorialController;
            if (tutorialController.ShouldStartBattleTutorial()) {
                WelcomeTutorialLoader.LoadScene("BattleView", null);
            } else {
                RegularLoader.LoadScene("Main", SceneData);
            }
        }
    }
}
