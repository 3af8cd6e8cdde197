/*
 * Fills the PvP victory screen with both names and the trophy change, activates it and plays the
 * victory sound. Skip sets the animator's SkipAnimation flag, and continue hands leaving the
 * battle back to the owning presenter.
 */
using MELROREN.Audio;
using MELROREN.Battle;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.EndOfBattle {
    public class PvpVictoryScreenPresenter : MonoBehaviour {
        [SerializeField]
        Animator animator;

        [SerializeField]
        Text playerName;

        [SerializeField]
        Text opponentName;

        [SerializeField]
        NumberChangeAnimator trophyTextAnimator;

        EndOfBattlePresenter _endOfBattlePresenter;

        static readonly int SkipAnimationHash = Animator.StringToHash("SkipAnimation");

        public void Init(EndOfBattlePresenter presenter, BattleResult result) {
            _endOfBattlePresenter = presenter;

            // The trophy change is after minus before: going from 100 to 130 animates +30,
            // starting at 100.
            trophyTextAnimator.SetNumberChange(
                result.TrophiesAfter - result.TrophiesBefore,
                result.TrophiesBefore
            );
            playerName.text = result.OnlinePlayer.Name;
            opponentName.text = result.OnlineOpponent.Name;

            gameObject.SetActive(true);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Victory);
        }

        public void OnSkipClicked() {
            animator.SetBool(SkipAnimationHash, true);
        }

        public void OnContinueButtonClicked() {
            _endOfBattlePresenter.LeaveBattleScene();
        }
    }
}
