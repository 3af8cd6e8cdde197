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
        /// Read from the "ai" keys on first use.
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
        /// Does nothing outside a running battle, so the AI never plays before the start or after
        /// the end.
        /// </summary>
        public void NotifyEnergyIncreased()
        {
            if (battleController == null || !battleController.IsStarted || battleController.IsEnded
                || battleController.IsPaused)
                return;

            Think();
        }

        protected abstract void Think();
    }
}
