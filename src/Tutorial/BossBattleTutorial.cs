namespace MELROREN.Tutorial
{
    /// <summary>
    /// The first boss, at the end of the first battleground: a stronger opponent.
    /// </summary>
    public class BossBattleTutorial : BattleStartTutorial
    {
        public BossBattleTutorial(TutorialController controller) : base(controller, "tutorial_boss_battle", "opponentHealthBar")
        {
        }
    }
}
