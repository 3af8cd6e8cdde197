namespace Assets.Scripts.MELROREN
{
    /// <summary>
    /// What tells this app apart from the studio's other builds of the game.
    /// </summary>
    public static class AppData
    {
        public enum AppIdentifier
        {
            CALROFEN
        }

        /// <summary>
        /// The app's store id.
        /// </summary>
        public const string StoreId = "example.cardstudio.game";
    }
}
