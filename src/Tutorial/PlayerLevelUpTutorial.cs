namespace MELROREN.Tutorial
{
    /// <summary>
    /// The first level-up alert: a higher level gives the player more health in battle.
    /// </summary>
    public class PlayerLevelUpTutorial : ExplanationTutorial
    {
        public PlayerLevelUpTutorial(TutorialController controller) : base(controller, "tutorial_player_level_up", "levelupAlertHealth")
        {
        }
    }
}
