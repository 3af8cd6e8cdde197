/*
 * Keeps the device screen awake only while the current battle is not paused. It follows whichever
 * battle controller the scene entry point selects and toggles the required WakeLock from that
 * controller's pause events. When the app goes to the background during a running regular battle,
 * it also pauses the battle and shows a pause alert.
 */
using IXBERO.AlertSystem;

using MELROREN.Controller;
using MELROREN.SceneLoading;
using MELROREN.UI;

using UnityEngine;

namespace MELROREN.Battle
{
    /// <summary>
    /// Make sure that the screen stays awake when we're in a non-paused battle
    /// </summary>
    [RequireComponent(typeof(WakeLock))]
    public class BattleWakeLock : MonoBehaviour
    {
        [SerializeField]
        private BattleSceneEntryPoint sceneEntryPoint;

        BattleControllerBase _battleController;
        WakeLock _wakeLock;

        #region Unity Lifecycle
        void Awake()
        {
            _wakeLock = GetComponent<WakeLock>();
        }

        void OnEnable()
        {
            // Applies the controller that is already selected first, then subscribes for later
            // selections.
            OnBattleControllerSelected(sceneEntryPoint.CurrentBattleController);
            sceneEntryPoint.OnBattleControllerSelectedEvent += OnBattleControllerSelected;
        }

        void OnDisable()
        {
            sceneEntryPoint.OnBattleControllerSelectedEvent -= OnBattleControllerSelected;
            StopListeningToPauses();
        }

		void OnApplicationPause(bool paused)
		{
            Debug.Log("[BattleWakeLock] OnApplicationPause(" + paused + ")");
            // Only regular battles are paused here, only while the app is being suspended, and
            // only if the battle is still running.
            if (IsBattling && _battleController is BattleControllerRegular && paused && !_battleController.IsPaused)
            {
				Debug.Log("[BattleWakeLock] Pausing battle and showing alert");
				_battleController.Pause();

				AlertController.Instance.Show<BattlePauseAlert>(alert =>
				{
					alert.Init(_battleController as BattleControllerRegular);
				});
			}
		}
        #endregion // Unity Lifecycle

        bool IsBattling
        {
            get { return _battleController != null && !_battleController.IsEnded && !_battleController.IsPaused; }
        }

        void OnBattleControllerSelected(BattleControllerBase controller)
        {
            // The old controller is unsubscribed before it is replaced, so its pause events stop
            // reaching the lock.
            StopListeningToPauses();
            _battleController = controller;
            StartListeningToPauses();
        }

        void StartListeningToPauses()
        {
            if (_battleController != null)
            {
                _battleController.OnBattlePausedEvent += OnBattlePaused;
                // Called once right away so the lock matches the new controller's current pause
                // state.
                OnBattlePaused(_battleController.IsPaused);
            }
        }

        void StopListeningToPauses()
        {
            if (_battleController != null)
            {
                _battleController.OnBattlePausedEvent -= OnBattlePaused;
            }
        }

        void OnBattlePaused(bool paused)
        {
            _wakeLock.SetLockEnabled(!paused);
        }
    }
}
