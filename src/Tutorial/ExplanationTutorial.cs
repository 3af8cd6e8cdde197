using IXBERO.Localization;

namespace MELROREN.Tutorial
{
    /// <summary>
    /// A tutorial of one explanation: its text in the centre, the pointer at the element the text
    /// is about, and it ends finished on the next tap.
    /// </summary>
    public abstract class ExplanationTutorial : TutorialBase
    {
        private readonly string _textKey;
        private readonly string _pointerPositionKey;

        protected ExplanationTutorial(TutorialController controller, string textKey, string pointerPositionKey) : base(controller)
        {
            _textKey = textKey;
            _pointerPositionKey = pointerPositionKey;
        }

        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();
            EnableScreenClick();
            ShowCenterText(Localization.Key(_textKey), false);
            PointAt(_pointerPositionKey);
            RunOnClick(OnExplanationRead);
        }

        /// <summary>
        /// The tap after the text; a tutorial that leads on to something overrides this.
        /// </summary>
        protected virtual void OnExplanationRead()
        {
            EndTutorial(true, true);
        }
    }
}
