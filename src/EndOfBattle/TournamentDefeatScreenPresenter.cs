/*
 * Shows the tournament defeat screen: names, trophy change and the defeat sound. It then checks
 * the current tournament to decide whether the player dropped a league and which buttons to offer.
 * A league drop sets an animator flag, and the animation later calls OnLeagueDecreased to show an
 * alert with the old and new league numbers. Continue starts matchmaking for another tournament
 * battle, while stop leaves through the owning presenter.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Audio;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.Effects;
using MELROREN.GameSparks;
using MELROREN.Tutorial;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.EndOfBattle {
    public class TournamentDefeatScreenPresenter : MonoBehaviour {
        [SerializeField]
        Text playerName;

        [SerializeField]
        Text opponentName;

        [SerializeField]
        NumberChangeAnimator trophyTextAnimator;

        [SerializeField]
        DissolveAnimator dissolver;

        [SerializeField]
        Animator animator;

        [SerializeField]
        GameObject battleButtonRoot;

        [SerializeField]
        GameObject continueButtonRoot;

        [SerializeField]
        GameObject stopButtonRoot;

        TournamentMatchmakingPresenter _matchmakingPresenter;
        EndOfBattlePresenter _endOfBattlePresenter;

        Tournament _tournament;

        static readonly int LeagueDecreasedHash = Animator.StringToHash("DidDecreaseLeague");

        int _currLeague;
        int _prevLeague;

        static readonly int SkipAnimationHash = Animator.StringToHash("SkipAnimation");

        public void Init(EndOfBattlePresenter presenter, BattleResult result) {
            _endOfBattlePresenter = presenter;

            // A new matchmaking presenter is made on each Init. Only OnContinueButtonClicked uses
            // it.
            _matchmakingPresenter = new TournamentMatchmakingPresenter();

            trophyTextAnimator.SetNumberChange(
                result.TrophiesAfter - result.TrophiesBefore,
                result.TrophiesBefore
            );
            playerName.text = result.OnlinePlayer.Name;
            opponentName.text = result.OnlineOpponent.Name;

            gameObject.SetActive(true);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Defeat);

            _tournament = RootController.Instance.GameSparksControllerGame.TournamentController.CurrentTournament;
            if (_tournament != null) {
                _currLeague = _tournament.League;
                // A league number lower than before counts as a decrease here: previous 3 and
                // current 2 sets DidDecreaseLeague.
                _prevLeague = result.PreviousLeague;

                if (_currLeague < _prevLeague) {
                    animator.SetBool(LeagueDecreasedHash, true);
                }
            }

            // Battling again needs a tournament that is entered and not expired. Otherwise only
            // the continue root is shown, which is also the case when there is no tournament at
            // all.
            bool canBattle = (_tournament != null && _tournament.Entered && !_tournament.Expired);
            continueButtonRoot.SetActive(!canBattle);
            battleButtonRoot.SetActive(canBattle);
            stopButtonRoot.SetActive(canBattle);
        }

        public void OnSkipClicked() {
            animator.SetBool(SkipAnimationHash, true);
        }

        public void OnContinueButtonClicked() {
            _matchmakingPresenter.GetMatchAndStartBattle();
        }

        public void OnStopButtonClicked() {
            _endOfBattlePresenter.LeaveBattleScene();
        }

        // Called in animation
        public void StartDissolving() {
            dissolver.SetDissolveMaterial();
        }

        // Called in animation
        public void OnLeagueDecreased() {
            AlertController.Instance.Show<GenericAlert>((alert) => {
                Localization.RawString message;
                // Without a tournament the league fields were never set, so the message falls back
                // to zero for both numbers.
                if (_tournament != null) {
                    message = Localization.Format(
                        Localization.Key("battle_lost_league_decreased"),
                        Localization.Integer(_tournament.DisplayLeagueNumber(_prevLeague)),
                        Localization.Integer(_tournament.DisplayLeagueNumber(_currLeague))
                    );
                } else {
                    message = Localization.Format(
                        Localization.Key("battle_lost_league_decreased"),
                        Localization.Integer(0),
                        Localization.Integer(0)
                    );
                }

                alert.LookLikeOkAlert(message, null);
            }, null);
        }
    }
}
