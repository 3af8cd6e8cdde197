using System.Collections.Generic;
using MELROREN.GameSparks;
using StorageHelpers;

namespace MELROREN.Controller
{
    /// <summary>
    /// The online parts whose data belongs to the current game: the tournament and the cloud save.
    /// </summary>
    public class GameSparksControllerGame : IController
    {
        private const string CloudSaveKey = "CloudSave";

        public GameSparksControllerGame(Dictionary<string, object> storage)
        {
            // RootController makes GameSparksControllerForever, and its authenticator, before this.
            TournamentController = new TournamentController(storage, RootController.Instance.GameSparksControllerForever.Authenticator);
            CloudSaveController = new MELRORENGameSparksCloudSaveController(SubDictionary.GetOrCreate(storage, CloudSaveKey));
        }

        public TournamentController TournamentController { get; private set; }

        public MELRORENGameSparksCloudSaveController CloudSaveController { get; private set; }

        /// <summary>
        /// Answers to cloud-save requests still on their way are dropped.
        /// </summary>
        public void Delete()
        {
            CloudSaveController.Delete();
        }

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> storage = TournamentController.Serialize();
            storage[CloudSaveKey] = CloudSaveController.Serialize();
            return storage;
        }
    }
}
