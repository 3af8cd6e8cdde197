using MELROREN.Audio;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.SceneLoading;
using MELROREN.Track;
using MELROREN.Tutorial;
using MELROREN.Webservice;
using UnityEngine;

namespace MELROREN
{
    /// <summary>
    /// The intro scene's start. It makes RootController and the objects that live as long as the
    /// app, then loads the first scene the player sees: the locked game when this version is
    /// locked, the battle tutorial for a player who has not finished it, else Main.
    /// </summary>
    public class GameStart : MonoBehaviour
    {
        /// <summary>
        /// The tutorials' overlay, made once and kept as long as the app.
        /// </summary>
        [SerializeField]
        private TutorialPresenter tutorialPresenterPrefab;

        /// <summary>
        /// The player of sounds and music, with its two sources and its clips, made once and kept as
        /// long as the app.
        /// </summary>
        [SerializeField]
        private AudioPlayer audioPlayerPrefab;

        private void Awake()
        {
            gameObject.AddComponent<DontDestroyOnLoad>();

            if (RootController.Instance == null)
            {
                RootController.Create();
            }

            CreatePersistentObject<StorageController>();
            CreatePersistentObject<StorageChecker>();
            CreatePersistentObject<Tracking>();
            Instantiate(audioPlayerPrefab).gameObject.AddComponent<DontDestroyOnLoad>();
            CreatePersistentObject<CardPackTimedHandler>();
            CreatePersistentObject<CloudSaveRoutineController>();
            CreatePersistentObject<WebClient>();
            CreatePersistentObject<LocalNotificationScheduler>();
            Instantiate(tutorialPresenterPrefab).gameObject.AddComponent<DontDestroyOnLoad>();
        }

        private void Start()
        {
            if (RootController.Instance.GameLockController.IsInstallLocked())
            {
                CalrofenSplashLoader.LoadScene(Constants.SCENE_LOCKED_GAME, LockedGameSceneData.BetaEnded());
            }
            else if (RootController.Instance.TutorialController.ShouldStartBattleTutorial())
            {
                // No scene data: the battle scene then starts the next battle tutorial.
                CalrofenSplashLoader.LoadScene(Constants.SCENE_BATTLE, null);
            }
            else
            {
                CalrofenSplashLoader.LoadScene(Constants.SCENE_MAIN, null);
            }
        }

        /// <summary>
        /// GameStats is no MonoBehaviour, so its play-time clock hears of pauses from here.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (RootController.Instance != null)
            {
                RootController.Instance.GameStats.OnApplicationPause(pause);
            }
        }

        private static void CreatePersistentObject<T>() where T : Component
        {
            var persistent = new GameObject(typeof(T).Name);
            persistent.AddComponent<DontDestroyOnLoad>();
            persistent.AddComponent<T>();
        }
    }
}
