/*
 * Schedules cloud-save synchronizations so that a sync starts no sooner than
 * minimumSecondsBetweenSyncs after the previous one, with the last start time kept in session
 * storage. Syncs are requested on Start, when the app resumes from pause, from an optional
 * periodic coroutine, and when player stats, campaign progress or card packs change. RequestSync
 * either syncs at once or starts a single delayed coroutine, and it ignores further requests while
 * that coroutine is pending. Synchronize asks the cloud saver to sync, stamps the time, clears the
 * dirty flag and drops the pending coroutine so that the next request can schedule again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Invoker;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.StorageHelpers;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN
{
    public class CloudSaveRoutineController: MonoBehaviour
    {
        /// <summary>
        /// Session-storage key under which the UTC ticks of the last sync start are stored.
        /// </summary>
        private const string LastTimeCloudSaveSyncedKey = "lastTimeCloudSaveSynced";

        /// <summary>
        /// 0 to turn of periodic checking
        /// </summary>
        [Tooltip("0 to turn of periodic checking")]
        [SerializeField]
        private float periodicSyncIntervalSeconds = 60f;

        /// <summary>
        /// 0 to sync ASAP when needed
        /// </summary>
        [Tooltip("0 to sync ASAP when needed")]
        [SerializeField]
        private float minimumSecondsBetweenSyncs = 10f;

        private MELRORENGameSparksCloudSaveController CloudSaver
        {
            get
            {
                return RootController.Instance.GameSparksControllerGame.CloudSaveController;
            }
        }

        /// <summary>
        /// Set by change events and cleared when a sync starts; while it is set, further change
        /// events do not request again.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Non-null only while a delayed sync is waiting, and it is the guard that keeps
        /// RequestSync from scheduling a second one.
        /// </summary>
        private IEnumerator _waitForSyncRoutine;

        #region UnityEvents

        private void Awake()
        {
            // Handlers are subscribed in Awake and removed in OnDestroy, so
            // RootController.Instance and its Player, CampaignController and CardPackController
            // must exist by then.
            RegisterEventHandlers();
        }

        private void Start()
        {
            RequestSync();

            if (periodicSyncIntervalSeconds > 0) {
                StartCoroutine(SyncCloudSavePeriodically());
            }
        }

        private void OnDestroy()
        {
            DeregisterEventHandlers();
            // Stops the periodic loop and any pending delayed sync, so none fires after
            // destruction.
            StopAllCoroutines();
        }

        private void OnApplicationPause(bool pause)
        {
            // Only the resume (pause == false) triggers a request; going into the background does
            // not.
            if (!pause) {
                RequestSync();
            }
        }

        #endregion

        #region Eventhandlers

        private void RegisterEventHandlers()
        {
            RootController root = RootController.Instance;
            root.Player.StatsChangedEvent += OnPlayerStatsChanged;
            root.CampaignController.CampaignProgressChangedEvent += OnCampaignProgressChanged;
            root.CardPackController.CardPackAddedEvent += OnPromiseChanged;
            root.CardPackController.CardPackStartedUnlockingEvent += OnPromiseChanged;
        }

        private void DeregisterEventHandlers()
        {
            RootController root = RootController.Instance;
            root.Player.StatsChangedEvent -= OnPlayerStatsChanged;
            root.CampaignController.CampaignProgressChangedEvent -= OnCampaignProgressChanged;
            root.CardPackController.CardPackAddedEvent -= OnPromiseChanged;
            root.CardPackController.CardPackStartedUnlockingEvent -= OnPromiseChanged;
        }

        private void OnPlayerStatsChanged()
        {
            MarkAsDirty();
        }

        private void OnCampaignProgressChanged(int bg, int ar)
        {
            MarkAsDirty();
        }

        private void OnPromiseChanged(int slot, CardPackPromise promise)
        {
            MarkAsDirty();
        }

        #endregion

        private IEnumerator SyncCloudSavePeriodically()
        {
            // The field is re-read on each pass, so setting it to 0 at runtime ends the loop after
            // the current wait.
            while (periodicSyncIntervalSeconds != 0)
            {
                yield return new WaitForSeconds(periodicSyncIntervalSeconds);
                RequestSync();
            }
        }

        private float GetMinimumWaitTimeTillNextSync()
        {
            DateTime currentTime = DateTime.UtcNow;
            var storage = RootController.Instance.GetSessionStorage();
            // A missing key yields 0 ticks, i.e. DateTime.MinValue, which makes the wait hugely
            // negative so the first sync runs at once.
            var lastSyncTime = new DateTime(DictionaryField.Get(storage, 0L, LastTimeCloudSaveSyncedKey), DateTimeKind.Utc);

            var minWaitTime = TimeSpan.FromSeconds(minimumSecondsBetweenSyncs);
            // Example: last sync 4 s ago with a 10 s minimum gives 10 - 4 = 6 s; a sync 15 s ago
            // gives -5, clamped to 0 below.
            float waitTime = (float)(lastSyncTime + minWaitTime - currentTime).TotalSeconds;
            return Mathf.Max(0f, waitTime);
        }

        private void MarkAsDirty()
        {
            if (_isDirty) {
                return;
            }
            _isDirty = true;
            RequestSync();
        }

        private void RequestSync()
        {
            if (_waitForSyncRoutine != null)
            {
                return;
            }

            float timeTillNextSync = GetMinimumWaitTimeTillNextSync();
            if (timeTillNextSync <= 0)
            {
                Synchronize();
            }
            else
            {
                // The enumerator is stored before being started so CancelWaitForSync can later
                // stop this exact routine.
                StartCoroutine(_waitForSyncRoutine = ActionRoutine.InvokeAction(Synchronize, timeTillNextSync));
            }
        }

        private void CancelWaitForSync()
        {
            if (_waitForSyncRoutine != null)
            {
                StopCoroutine(_waitForSyncRoutine);
                _waitForSyncRoutine = null;
            }
        }

        private void SyncStarted()
        {
            var storage = RootController.Instance.GetSessionStorage();
            DictionaryField.Set(storage, LastTimeCloudSaveSyncedKey, DateTime.UtcNow.Ticks);

            _isDirty = false;
        }

        /// <summary>
        /// The time is stamped as soon as the sync is requested, so the throttle counts from the
        /// request and not from the sync finishing.
        /// </summary>
        private void Synchronize()
        {
            CloudSaver.SynchronizeCloudSave();
            SyncStarted();
            // Clearing the pending routine here is what lets RequestSync schedule again after a
            // delayed sync has fired.
            CancelWaitForSync();
        }
    }
}
