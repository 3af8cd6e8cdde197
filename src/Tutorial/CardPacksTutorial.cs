namespace MELROREN.Tutorial
{
    /// <summary>
    /// A won card pack waits in its slot on the campaign view, to be unlocked and opened.
    /// </summary>
    public class CardPacksTutorial : ExplanationTutorial
    {
        public CardPacksTutorial(TutorialController controller) : base(controller, "tutorial_card_packs", "cardPackSlot")
        {
        }
    }
}
