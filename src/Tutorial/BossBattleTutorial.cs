namespace MELROREN.Tutorial
{
    /// <summary>
    /// The first boss, at the end of the first battleground: a stronger opponent. The countdown
    /// starts once it is read.
    /// </summary>
    public class BossBattleTutorial : ExplanationTutorial
    {
        public BossBattleTutorial(TutorialController controller) : base(controller, "tutorial_boss_battle", "opponentHealthBar")
        {
        }

        protected override void OnExplanationRead()
        {
            base.OnExplanationRead();
            Controller.BattleController.StartBattleAfterCountdown();
        }
    }
}
