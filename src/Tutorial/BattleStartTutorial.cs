namespace MELROREN.Tutorial
{
    /// <summary>
    /// An explanation shown before a battle starts: the battle's countdown starts once it is read.
    /// </summary>
    public abstract class BattleStartTutorial : ExplanationTutorial
    {
        protected BattleStartTutorial(TutorialController controller, string textKey, string pointerPositionKey)
            : base(controller, textKey, pointerPositionKey)
        {
        }

        protected override void OnExplanationRead()
        {
            base.OnExplanationRead();
            Controller.BattleController.StartBattleAfterCountdown();
        }
    }
}
