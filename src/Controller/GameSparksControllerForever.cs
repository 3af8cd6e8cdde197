using GameSparks.Core;
using MELROREN.GameSparks;

namespace MELROREN.Controller
{
    /// <summary>
    /// The online parts that outlive a game: the connection to GameSparks, the player's account,
    /// the friends feed and the leaderboards. Creating it starts connecting.
    /// </summary>
    public class GameSparksControllerForever : IController
    {
        public GameSparksControllerForever()
        {
            Authenticator = new GameSparksAuthenticator();
            FeedController = new MELRORENFeedController(Authenticator);
            LeaderboardsController = new LeaderboardsController(Authenticator);

            GS.GameSparksAvailable += OnGameSparksAvailable;
            GS.Initialise();
            HasInitializedConnection = GS.Available;
        }

        public GameSparksAuthenticator Authenticator { get; private set; }

        public MELRORENFeedController FeedController { get; private set; }

        public LeaderboardsController LeaderboardsController { get; private set; }

        /// <summary>
        /// True once the connection has come up; it stays true if the connection is lost later.
        /// </summary>
        public bool HasInitializedConnection { get; private set; }

        public void Delete()
        {
            GS.GameSparksAvailable -= OnGameSparksAvailable;
            Authenticator.Delete();
        }

        private void OnGameSparksAvailable(bool available)
        {
            if (available)
            {
                HasInitializedConnection = true;
            }
        }
    }
}
