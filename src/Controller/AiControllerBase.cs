using MELROREN.Properties;
using UnityEngine;

namespace MELROREN.Controller
{
    /// <summary>
    /// Base for the computer opponent of a battle. The battle controller calls NotifyEnergyIncreased
    /// every running frame; the AI then decides whether the Opponent plays a card.
    /// </summary>
    public abstract class AiControllerBase : MonoBehaviour
    {
        [SerializeField] private BattleControllerBase battleController;

        private AIProperties _properties;

        protected BattleControllerBase BattleController { get { return battleController; } }

        /// <summary>
        /// Read from the "ai" keys on first use, unless a battle set its own.
        /// </summary>
        protected AIProperties Properties
        {
            get
            {
                if (_properties == null)
                    _properties = new AIProperties();
                return _properties;
            }
        }

        /// <summary>
        /// A battle with its own AI settings (a tutorial battle) sets them before it starts.
        /// </summary>
        public void SetProperties(AIProperties properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Does nothing outside a running battle, so the AI never plays before the start or after
        /// the end, nor while it is disabled (a tutorial holding it back).
        /// </summary>
        public void NotifyEnergyIncreased()
        {
            if (!enabled || battleController == null || !battleController.IsStarted || battleController.IsEnded
                || battleController.IsPaused)
                return;

            Think();
        }

        protected abstract void Think();
    }
}
