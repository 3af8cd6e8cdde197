using System.Collections.Generic;
using MELROREN.GameSparks;

namespace MELROREN.Controller
{
    /// <summary>
    /// The online parts whose data belongs to the current game: the tournament.
    /// </summary>
    public class GameSparksControllerGame : IController
    {
        public GameSparksControllerGame(Dictionary<string, object> storage)
        {
            // RootController makes GameSparksControllerForever, and its authenticator, before this.
            TournamentController = new TournamentController(storage, RootController.Instance.GameSparksControllerForever.Authenticator);
        }

        public TournamentController TournamentController { get; private set; }

        public void Delete() { }

        public Dictionary<string, object> Serialize()
        {
            return TournamentController.Serialize();
        }
    }
}
