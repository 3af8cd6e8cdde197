namespace MELROREN.Tutorial
{
    /// <summary>
    /// The first look at the card collection: the battle deck holds the cards a battle is fought
    /// with.
    /// </summary>
    public class DeckViewTutorial : ExplanationTutorial
    {
        public DeckViewTutorial(TutorialController controller) : base(controller, "tutorial_deck_view", "deckViewDeck")
        {
        }

        /// <summary>
        /// The campaign is next: its button gets the badge.
        /// </summary>
        protected override void OnExplanationRead()
        {
            base.OnExplanationRead();
            Controller.SetCampaignViewBadgeShown();
        }
    }
}
