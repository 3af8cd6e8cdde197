namespace MELROREN.Tutorial
{
    /// <summary>
    /// The first battle after the battle tutorials: it lasts only as long as the timer runs. The
    /// countdown starts once it is read.
    /// </summary>
    public class FirstOfficialBattleTutorial : ExplanationTutorial
    {
        public FirstOfficialBattleTutorial(TutorialController controller) : base(controller, "tutorial_first_official_battle", "battleTimer")
        {
        }

        protected override void OnExplanationRead()
        {
            base.OnExplanationRead();
            Controller.BattleController.StartBattleAfterCountdown();
        }
    }
}
