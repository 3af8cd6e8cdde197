/*
 * Chooses the tournament victory or defeat screen. On leaving, it sends stats and loads Main with
 * TargetView set to PvpView, whatever the result.
 */
using MELROREN.SceneLoading;
using UnityEngine;

namespace MELROREN.EndOfBattle {
    public class TournamentEndOfBattlePresenter : EndOfBattlePresenter {
        [SerializeField]
        TournamentVictoryScreenPresenter victoryScreen;

        [SerializeField]
        TournamentDefeatScreenPresenter defeatScreen;

        public override void Show(EndOfBattleSceneData sceneData) {
            base.Show(sceneData);

            if (SceneData.BattleResult.PlayerWon) {
                victoryScreen.Init(this, SceneData.BattleResult);
            } else {
                defeatScreen.Init(this, SceneData.BattleResult);
            }
        }

        public override void LeaveBattleScene() {
            base.LeaveBattleScene();

            // TargetView is written into the shared scene data before it is passed to the loader.
            SceneData.TargetView = "PvpView";
            RegularLoader.LoadScene("Main", SceneData);
        }
    }
}
