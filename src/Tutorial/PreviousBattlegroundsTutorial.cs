namespace MELROREN.Tutorial
{
    /// <summary>
    /// After a battle lost past the first battleground: earlier battlegrounds can be fought again
    /// to grow stronger. The replay tutorial follows.
    /// </summary>
    public class PreviousBattlegroundsTutorial : ExplanationTutorial
    {
        public PreviousBattlegroundsTutorial(TutorialController controller) : base(controller, "tutorial_previous_battlegrounds", "worldMapOverviewButton")
        {
        }

        protected override void OnExplanationRead()
        {
            base.OnExplanationRead();
            if (Controller.ShouldStartReplayBattlegroundsTutorial())
            {
                Controller.StartReplayBattlegroundsTutorial();
            }
        }
    }
}
