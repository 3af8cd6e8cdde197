using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;
using MELROREN.GameSparks;
using MELROREN.Model;
using StorageHelpers;

namespace MELROREN.Controller
{
    /// <summary>
    /// The online parts whose data belongs to the current game: the tournament, the cloud save and
    /// the campaign battles reported to the server.
    /// </summary>
    public class GameSparksControllerGame : GameSparksControllerBase, IController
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
        /// Reports a won campaign battle with the deck that won it. Without a connection it is sent
        /// once the connection is back; a player who is not logged in sends nothing.
        /// </summary>
        public void SendCampaignBattleWonEvent(int territoryNumber, int checkpointNumber, BattleDeck deck)
        {
            SendCampaignBattleEvent(() => new LogEventRequest_CampaignBattleWon()
                .Set_Territory(territoryNumber)
                .Set_Checkpoint(checkpointNumber)
                .Set_Deck(BattleDeckToGSData(deck))
                .Send(LogErrors));
        }

        public void SendCampaignBattleLostEvent(int territoryNumber, int checkpointNumber, BattleDeck deck)
        {
            SendCampaignBattleEvent(() => new LogEventRequest_CampaignBattleLost()
                .Set_Territory(territoryNumber)
                .Set_Checkpoint(checkpointNumber)
                .Set_Deck(BattleDeckToGSData(deck))
                .Send(LogErrors));
        }

        private static void SendCampaignBattleEvent(Action send)
        {
            GameSparksAuthenticator authenticator = RootController.Instance.GameSparksControllerForever.Authenticator;
            if (authenticator.IsLoggedIn)
            {
                authenticator.TryAuthenticated(send);
            }
        }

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
