/*
 * Calls RootController.SaveAll every saveInterval seconds, when the application pauses, and when
 * this singleton is destroyed. A saveInterval of zero or less turns off only the periodic saves;
 * the pause and destroy saves still happen.
 */
using System.Collections;
using UnityEngine;

namespace MELROREN
{
    using Controller;

    public sealed class StorageController : MonoBehaviourSingleton<StorageController>
    {
        [SerializeField]
        private float saveInterval = 10f;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            if(saveInterval > 0)
                StartCoroutine(SaveAllPeriodically());
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Only the move into pause saves; resuming calls this with false and does nothing.
            if (pauseStatus)
            {
                SaveGame();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SaveGame();
        }

        IEnumerator SaveAllPeriodically()
        {
            while (true)
            {
                yield return new WaitForSeconds(saveInterval);
                SaveGame();
            }
        }

        void SaveGame()
        {
            // Saving is skipped when there is no root controller.
            RootController rootController = RootController.Instance;

            if (rootController != null)
                rootController.SaveAll();
        }
    }
}
