/*
 * Base for the presenters that pick a victory or defeat screen. Show must run first, because
 * Result reads from the stored SceneData. Overrides of LeaveBattleScene call the base, which sends
 * game stats before they load a scene.
 */
using MELROREN.Battle;
using MELROREN.SceneLoading;
using UnityEngine;

namespace MELROREN.EndOfBattle {
    public abstract class EndOfBattlePresenter : MonoBehaviour {
        protected EndOfBattleSceneData SceneData {
            get;
            private set;
        }

        protected BattleResult Result {
            get {
                return SceneData.BattleResult;
            }
        }

        public virtual void Show(EndOfBattleSceneData sceneData) {
            SceneData = sceneData;
        }

        public virtual void LeaveBattleScene() {
            PlayerDataServerCallHandler.SendGameStats();
        }
    }
}
