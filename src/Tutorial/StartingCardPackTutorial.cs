namespace MELROREN.Tutorial
{
    /// <summary>
    /// The starting pack after the battle tutorials: its cards join the collection, so the cards
    /// button gets its badge and the pointer.
    /// </summary>
    public class StartingCardPackTutorial : ExplanationTutorial
    {
        public StartingCardPackTutorial(TutorialController controller) : base(controller, "tutorial_starting_card_pack", TutorialPresenter.CardCollectionButtonPointerKey)
        {
        }

        public override void OnTutorialStarted()
        {
            Controller.SetCardCollectionBadgeShown();
            base.OnTutorialStarted();
        }
    }
}
