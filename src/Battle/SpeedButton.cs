/*
 * Switches a regular battle's logic time scale between a normal and a slow value on each click and
 * swaps two images to show the current mode.
 */
using MELROREN.Controller;
using UnityEngine;

namespace MELROREN.Battle
{
    public class SpeedButton : MonoBehaviour
    {
        [SerializeField]
        private float NormalSpeed = 1f;
        
        [SerializeField]
        private float SlowSpeed = 0.5f;

        [SerializeField]
        private GameObject slowImage;
        
        [SerializeField]
        private GameObject fastImage;

        private BattleControllerRegular _battleController;
        /// <summary>
        /// Starts false, so the first click slows the battle, and Start shows the fast image to
        /// match.
        /// </summary>
        private bool _slowed;
        
        private void Start()
        {
            slowImage.SetActive(_slowed);
            fastImage.SetActive(!_slowed);
        }

        public void OnClicked()
        {
            ToggleSpeed();
        }
        
        /// <summary>
        /// Any other controller type leaves the button hidden.
        /// </summary>
        public void SetBattleController(BattleControllerBase battleController)
        {
            _battleController = battleController as BattleControllerRegular;

            gameObject.SetActive(_battleController != null);
        }

        private void ToggleSpeed()
        {
            // Flips the state first; e.g. with the defaults, the first click sets 0.5 and the
            // second restores 1.
            _slowed = !_slowed;

            if (_slowed)
            {
                _battleController.SetBattleLogicTimeScale(SlowSpeed);
            }
            else
            {
                _battleController.SetBattleLogicTimeScale(NormalSpeed);
            }

            slowImage.SetActive(_slowed);
            fastImage.SetActive(!_slowed);
        }

    }
}
