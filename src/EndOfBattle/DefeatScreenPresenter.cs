/*
 * Shows the defeat screen of a regular battle. Init stores the owning end-of-battle presenter,
 * activates the screen and plays the defeat sound. Its button handlers restart from a checkpoint,
 * skip the screen's animation, or leave the battle through the owning presenter.
 */
using MELROREN.Audio;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.EndOfBattle {
    public class DefeatScreenPresenter : MonoBehaviour {
        [SerializeField]
        BattleControllerTutorial battleControllerTutorial;
        
        [SerializeField]
        BattleControllerCheckpoint battleControllerCheckpoint;

        [SerializeField]
        Animator animator;

        EndOfBattlePresenter _endOfBattlePresenter;

        /// <summary>
        /// Hashed once, so SetBool does not hash the parameter name again on each click.
        /// </summary>
        static readonly int SkipAnimationHash = Animator.StringToHash("SkipAnimation");

        public void Init(EndOfBattlePresenter presenter, BattleResult result) {
            _endOfBattlePresenter = presenter;

            gameObject.SetActive(true);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Defeat);
        }

        public void OnRetryButtonClicked() {
            battleControllerCheckpoint.PlayerRestarts();
        }

        public void OnSkipClicked() {
            animator.SetBool(SkipAnimationHash, true);
        }

        public void OnContinueButtonClicked() {
            _endOfBattlePresenter.LeaveBattleScene();
        }
    }
}
