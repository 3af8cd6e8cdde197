using MELROREN.Model;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// Represents a match creted between this player and server. Useful to
    /// discern whether players are in a match or not.
    /// </summary>
    public class Match
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MELROREN.GameSparks.Match"/> class.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="opponent">Opponent.</param>
        public Match(string id, OnlinePlayer opponent)
        {
            Id = id;
            Opponent = opponent;
            // A new match always starts in the not-started state. Start is the only way to change
            // it.
            Started = false;
        }

        /// <summary>
        /// Gets a value indicating whether the match has started.
        /// </summary>
        /// <value><c>true</c> if start; otherwise, <c>false</c>.</value>
        public bool Started { get; private set; }

        /// <summary>
        /// Gets the match identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the opponent.
        /// </summary>
        /// <value>The opponent.</value>
        public OnlinePlayer Opponent { get; private set; }

        /// <summary>
        /// Start the match.
        /// </summary>
        public void Start()
        {
            // Start is one-way. There is no member that sets Started back to false.
            Started = true;
        }
    }
}
