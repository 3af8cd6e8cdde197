namespace MELROREN.Tutorial
{
    /// <summary>
    /// New cards were found that are not in the battle deck yet: they can be put in it.
    /// </summary>
    public class NewCardsInDeckTutorial : ExplanationTutorial
    {
        public NewCardsInDeckTutorial(TutorialController controller) : base(controller, "tutorial_new_cards_in_deck", "deckViewNewCards")
        {
        }
    }
}
