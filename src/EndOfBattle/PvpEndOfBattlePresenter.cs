/*
 * Picks the PvP victory or defeat screen from the battle result.
 */
using MELROREN.SceneLoading;
using UnityEngine;

namespace MELROREN.EndOfBattle {
    public class PvpEndOfBattlePresenter : EndOfBattlePresenter {
        [SerializeField]
        PvpVictoryScreenPresenter victoryScreen;

        [SerializeField]
        PvpDefeatScreenPresenter defeatScreen;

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

            // After the stats are sent, a win moves on to RewardsView without scene data. A loss
            // goes back to the PvP scene with the same scene data.
            if (Result.PlayerWon) {
                RegularLoader.LoadScene("RewardsView", null);
            } else {
                RegularLoader.LoadScene("PvP", SceneData);
            }
        }
    }
}
