/*
 * Starts a tournament battle by loading the battle scene through PvpLoader. The opponent is built
 * from the local player's own data, and the league comes from the current tournament. The
 * tournament controller is fetched once in the constructor, so RootController must be ready before
 * this presenter is created.
 */
using IXBERO.AlertSystem;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.SceneLoading;

namespace MELROREN.UI
{
    public class TournamentMatchmakingPresenter
    {
        private readonly TournamentController _tournamentController;

        public TournamentMatchmakingPresenter()
        {
            _tournamentController = RootController.Instance.GameSparksControllerGame.TournamentController;
        }

        public void GetMatchAndStartBattle()
        {
            StartBattle();
        }

        private void StartBattle()
        {
            var opponent = OnlinePlayer.CreateFromPlayer(RootController.Instance.Player);
            // CurrentTournament must be set when this runs, because its League is read directly.
            PvpLoader.LoadScene("BattleView", opponent, true,
                _tournamentController.CurrentTournament.League);
        }

        private void ShowSpinner(bool show)
        {
            if (show)
            {
                AlertController.Instance.Show<BusyWaitingAlert>(null);
            }
            else
            {
                AlertController.Instance.Hide(AlertController.Instance.GetAlert<BusyWaitingAlert>());
            }
        }
    }
}
