/*
 * Fills the PvP defeat screen with both player names and the trophy change, activates it and plays
 * the defeat sound. Its buttons skip the animation or leave through the owning presenter, and an
 * animation event starts the dissolve effect.
 */
using MELROREN.Audio;
using MELROREN.Battle;
using MELROREN.Effects;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.EndOfBattle {
    public class PvpDefeatScreenPresenter : MonoBehaviour {
        [SerializeField]
        Animator animator;

        [SerializeField]
        Text playerName;

        [SerializeField]
        Text opponentName;

        [SerializeField]
        NumberChangeAnimator trophyTextAnimator;

        [SerializeField]
        DissolveAnimator dissolver;

        EndOfBattlePresenter _endOfBattlePresenter;

        bool _didStartDissolving;

        static readonly int SkipAnimationHash = Animator.StringToHash("SkipAnimation");

        public void Init(EndOfBattlePresenter presenter, BattleResult result) {
            _endOfBattlePresenter = presenter;

            // Passes the change and the starting count: 120 trophies before and 95 after animate
            // -25, starting from 120.
            trophyTextAnimator.SetNumberChange(
                result.TrophiesAfter - result.TrophiesBefore,
                result.TrophiesBefore
            );
            playerName.text = result.OnlinePlayer.Name;
            opponentName.text = result.OnlineOpponent.Name;

            gameObject.SetActive(true);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Defeat);
        }

        public void OnSkipClicked() {
            animator.SetBool(SkipAnimationHash, true);
        }

        public void OnContinueButtonClicked() {
            _endOfBattlePresenter.LeaveBattleScene();
        }

        // Called in animation
        public void StartDissolving() {
            // The flag lets the animation event fire more than once, while the dissolve material
            // is set only on the first call.
            if (!_didStartDissolving) {
                _didStartDissolving = true;
                dissolver.SetDissolveMaterial();
            }
        }
    }
}
