namespace MELROREN.Tutorial
{
    /// <summary>
    /// Checkpoints already won can be fought again, for more cards and coins.
    /// </summary>
    public class ReplayBattlegroundsTutorial : ExplanationTutorial
    {
        public ReplayBattlegroundsTutorial(TutorialController controller) : base(controller, "tutorial_replay_battlegrounds", "battleButtonWorldMap")
        {
        }
    }
}
