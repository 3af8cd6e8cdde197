namespace MELROREN.Properties
{
	/// <summary>
	/// The scripted battle of one battle tutorial, read under "battleTutorial_&lt;n&gt;" with n
	/// counted from 1: index 0 reads battleTutorial_1. Its sides are TutorialPlayerProperties under
	/// ".player" and ".opponent", its AI settings AIProperties under ".ai".
	/// </summary>
	public class BattleTutorialProperties : BaseProperties
	{
		public BattleTutorialProperties(int tutorialIndex) : base("battleTutorial_" + (tutorialIndex + 1))
		{
		}

		public TutorialPlayerProperties PlayerProperties
		{
			get { return new TutorialPlayerProperties(BaseKey + ".player"); }
		}

		public TutorialPlayerProperties OpponentProperties
		{
			get { return new TutorialPlayerProperties(BaseKey + ".opponent"); }
		}

		public AIProperties AIProperties
		{
			get { return new TutorialAIProperties(BaseKey + ".ai"); }
		}

		private class TutorialAIProperties : AIProperties
		{
			public TutorialAIProperties(string baseKey) : base(baseKey)
			{
			}
		}
	}
}
