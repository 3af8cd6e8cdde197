namespace MELROREN.Tutorial
{
    /// <summary>
    /// The first battle after the battle tutorials: it lasts only as long as the timer runs.
    /// </summary>
    public class FirstOfficialBattleTutorial : BattleStartTutorial
    {
        public FirstOfficialBattleTutorial(TutorialController controller) : base(controller, "tutorial_first_official_battle", "battleTimer")
        {
        }
    }
}
