namespace MELROREN.Tutorial
{
    /// <summary>
    /// The first look at a battleground past the first: its checkpoints are fought one after the
    /// other.
    /// </summary>
    public class BattlegroundTutorial : ExplanationTutorial
    {
        public BattlegroundTutorial(TutorialController controller) : base(controller, "tutorial_battleground", "battleButtonWorldMap")
        {
        }
    }
}
