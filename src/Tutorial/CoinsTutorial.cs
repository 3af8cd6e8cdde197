namespace MELROREN.Tutorial
{
    /// <summary>
    /// A pack gave coins and a card already owned: coins and copies go into upgrading cards.
    /// </summary>
    public class CoinsTutorial : ExplanationTutorial
    {
        public CoinsTutorial(TutorialController controller) : base(controller, "tutorial_coins", "coinsCounter")
        {
        }
    }
}
