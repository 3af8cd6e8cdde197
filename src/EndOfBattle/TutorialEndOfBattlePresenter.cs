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
            // Only the stats of the base classes' leaving: their load of Main or WorldMap would
            // make the loader drop the load below.
            PlayerDataServerCallHandler.SendGameStats();

            var tutorialController = RootController.Instance.TutorialController;
            if (tutorialController.ShouldStartBattleTutorial()) {
                WelcomeTutorialLoader.LoadScene("BattleView", null);
            } else {
                RegularLoader.LoadScene("Main", SceneData);
            }
        }
    }
}
