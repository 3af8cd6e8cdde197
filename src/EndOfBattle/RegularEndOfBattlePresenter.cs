/*
 * Chooses the regular victory or defeat screen. On leaving, it sends stats and loads Main after a
 * win or WorldMap after a loss, passing the scene data along.
 */
using MELROREN.SceneLoading;
using UnityEngine;

namespace MELROREN.EndOfBattle {
    public class RegularEndOfBattlePresenter : EndOfBattlePresenter {
        [SerializeField]
        VictoryScreenPresenter victoryScreen;

        [SerializeField]
        DefeatScreenPresenter defeatScreen;

        public override void Show(EndOfBattleSceneData sceneData) {
            base.Show(sceneData);

            if (Result.PlayerWon) {
                victoryScreen.Init(this, Result);
            } else {
                defeatScreen.Init(this, Result);
            }
        }

        public override void LeaveBattleScene() {
            base.LeaveBattleScene();

            // The permission prompt comes only after a win, only when the scene data asks for it,
            // and before the scene load starts.
            if (Result.PlayerWon && SceneData.AskForLocalNotificationPermission) {
                MonoBehaviourSingleton<LocalNotificationScheduler>.Instance.AskForPermissions();
            }

            string target = Result.PlayerWon ? "Main" : "WorldMap";
            RegularLoader.LoadScene(target, SceneData);
        }
    }
}
