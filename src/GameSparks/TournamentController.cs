using System.Collections.Generic;
using StorageHelpers;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// Keeps the tournament the player knows of, saved with the game.
    /// </summary>
    public class TournamentController
    {
        private const string CurrentTournamentKey = "Tournament";

        public TournamentController(Dictionary<string, object> storage)
        {
            // No tournament is known until one is saved.
            if (storage.ContainsKey(CurrentTournamentKey))
            {
                CurrentTournament = DictionaryField.GetIDictionaryStored(storage, new Tournament(), CurrentTournamentKey);
            }
        }

        public Tournament CurrentTournament { get; private set; }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            if (CurrentTournament != null)
            {
                DictionaryField.SetIDictionaryStored(storage, CurrentTournamentKey, CurrentTournament);
            }
            return storage;
        }
    }
}
