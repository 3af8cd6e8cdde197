/*
 * Keeps the local game save and the GameSparks cloud save in step by tracking, per device id, how
 * many times each device has pushed a save. Synchronizing fetches the cloud metadata, compares the
 * cloud's device counters with the local ones, and either pushes the local save or asks the player
 * which side to keep. Choosing the cloud save places the downloaded data and counters in static
 * fields and loads the "Restart" scene. After the restart, ConsumeCloudStorageOverride and
 * Deserialize each read and clear those fields once. The counter map is stored with the base
 * storage in Serialize and Deserialize.
 */
using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using MELROREN.Audio;
using MELROREN.SceneLoading;
using UnityEngine;
using MELROREN.Utilities;
using MELROREN.Controller;
using MELROREN.Track;
using IXBERO.Storage;
using IXBERO.Localization;
using IXBERO.AlertSystem;

namespace MELROREN.GameSparks
{
    public class MELRORENGameSparksCloudSaveController : GameSparksCloudSaveController
    {
        public MELRORENGameSparksCloudSaveController(Dictionary<string, object> storage)
            : base(storage)
        {
        }

        #region Authenticator

        protected GameSparksAuthenticator Authenticator
        {
            get { return RootController.Instance.GameSparksControllerForever.Authenticator; }
        }

        #endregion

        #region External Save state access 

        /// <summary>
        /// Holds downloaded cloud data across the scene restart; ConsumeCloudStorageOverride hands
        /// it out once and clears it.
        /// </summary>
        private static Dictionary<string, object> ReplacingGameLifecycleData = null;

        public static Dictionary<string,object> ConsumeCloudStorageOverride()
        {
            var replacingData = ReplacingGameLifecycleData;
            ReplacingGameLifecycleData = null;
            return replacingData;
        }

        public static bool HasCloudStorageOverride
        {
            get
            {
                return ReplacingGameLifecycleData != null;
            }
        }

        #endregion

        #region DeviceBasedSaveIndex

        /// <summary>
        /// This device's own push counter, keyed by DeviceInfo.UniqueID; a device with no entry
        /// reads as 0.
        /// </summary>
        private long DeviceSaveIndex
        {
            set { _cloudSaveDeviceIndices[DeviceInfo.UniqueID] = value; }
            get
            {
                long result;
                return _cloudSaveDeviceIndices.TryGetValue(DeviceInfo.UniqueID, out result) ? result : 0;
            }
        }

        #endregion

        #region Sync indices support

        private static Dictionary<string, long> ReplacingDeviceSaveIndices;
        private Dictionary<string, long> _cloudSaveDeviceIndices;

        /// <summary>
        /// Writes the per-device counters into the storage under their own key, next to whatever
        /// the base class stores.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            var storage = base.Serialize();
            StorageHelpers.SubDictionary.Set(storage, CloudSaveDeviceSyncIndicesKey, _cloudSaveDeviceIndices);
            return storage;
        }

        /// <summary>
        /// Counters left by a cloud download take precedence over the stored ones and are cleared
        /// after use, so they apply to one load only.
        /// </summary>
        protected override void Deserialize(Dictionary<string, object> storage)
        {
            base.Deserialize(storage);
            if (ReplacingDeviceSaveIndices == null)
            {
                _cloudSaveDeviceIndices = StorageHelpers.SubDictionary.Get(storage, new Dictionary<string, long>(), CloudSaveDeviceSyncIndicesKey);
            }
            else
            {
                _cloudSaveDeviceIndices = ReplacingDeviceSaveIndices;
                ReplacingDeviceSaveIndices = null;
            }
        }

        #endregion

        #region Cloud Save in public

        public void SynchronizeCloudSave()
        {
            SynchronizeCloudSaveBeforeCallback(null);
        }

        public void SynchronizeCloudSaveBeforeCallback(System.Action callback)
        {
            // The conflict flag is computed inside FetchCloudSaveMetaData against the local map,
            // before the map is replaced here, so the comparison sees the old local counters.
            FetchCloudSaveMetaData((meta, conflict) => {
                // The local index map is replaced by the cloud map before the decision, unless
                // the cloud call failed or the player is not logged in.
                if (meta.Success)
                {
                    _cloudSaveDeviceIndices = meta.DeviceSyncIndices();
                }
                if (conflict)
                {
                    // Keeping the local save pushes it and then runs the callback; taking the
                    // cloud save restarts the game and the callback is not run.
                    AskToReplaceSaveGame(meta, () => OverwriteRemoteWithLocal(callback), OverwriteLocalWithRemote);
                }
                else
                {
                    OverwriteRemoteWithLocal(callback);
                }
            });
        }

        public void FetchCloudSaveMetaData(Action<CloudSaveMetaDataResult, bool> callback)
        {
            if (RootController.Instance == null)
            {
                Debug.LogWarningFormat("[{0}] Tried to synchronize save game with the cloud, but found no RootController", LogTag);
                return;
            }

            // When not logged in, the callback still fires, with a NotLoggedIn result and no
            // conflict, so synchronizing goes on to the push path.
            if (Authenticator.IsLoggedIn)
            {
                FetchCloudSaveMetaData(StorageLifecycle.Game.ToString(), (metaDataResult) =>
                {
                    var deviceSyncIndices = metaDataResult.DeviceSyncIndices();
                    // With no cloud save data there is nothing to conflict with, whatever the
                    // counters say.
                    var hasConflict = metaDataResult.HasSyncData() && HasConflictWithLocalGame(deviceSyncIndices);

                    EventTools.Fire(callback, metaDataResult, hasConflict);
                });
            }
            else
            {
                EventTools.Fire(callback, new CloudSaveMetaDataResult(GSError.NotLoggedIn, new GSData()), false);
            }
        }   

        /// <summary>
        /// Does nothing when no AlertController exists, so neither action runs; the first action
        /// passed to the alert is the local-overwrite one and the second the cloud-overwrite one.
        /// </summary>
        public void AskToReplaceSaveGame(CloudSaveMetaDataResult metaDataResult, Action overwriteCloudCallback, Action overwriteLocalCallback)
        {
            AlertController controller = AlertController.Instance;
            if (controller != null)
            {
                controller.Show<GenericAlert>((alert) =>
                {
                    var lastSyncData = metaDataResult.LastSyncMetaData();

                    alert.LookLikeYesNoAlert(
                        Localization.Format(
                            Localization.Key("found_conflicting_savegame"),
                            Localization.ShortDateTime(DateTime.Now + metaDataResult.LastSyncDateDiff().Value),
                            lastSyncData.ContainsKey(CloudSaveDeviceNameKey) ? Localization.Literal(lastSyncData[CloudSaveDeviceNameKey]) : Localization.Key("cloud_save_unknown_device")),
                        overwriteLocalCallback, overwriteCloudCallback);
                }, null);
            }
        }

        #endregion

        #region Events Management

        public void OverwriteLocalWithRemote()
        {
            Authenticator.TryAuthenticated(() =>
            {
                if (Destroyed)
                {
                    return;
                }

                PullCloudSaveData(StorageLifecycle.Game.ToString(), result =>
                {
                    // Only cloud results that contain save data replace the local game and trigger
                    // the restart.
                    if (result.HasSyncData())
                    {
                        string data = result.LastSyncData();
                        // This callback is also called when there's no saved data in the cloud for this user - check for that first.
                        ReplacingGameLifecycleData = Storage.StringToDict(data);
                        ReplacingDeviceSaveIndices = result.DeviceSyncIndices();
                        RegularLoader.LoadScene("Restart", null);
                    }
                });
            });
        }

        public void OverwriteRemoteWithLocal(System.Action callback = null)
        {
            Authenticator.TryAuthenticated(() =>
            {
                if (Destroyed)
                {
                    return;
                }

                PushGameStorageToCloudSave(callback: callback);
            });
        }

        #endregion

        private void PushGameStorageToCloudSave(string save = null, System.Action callback = null)
        {
            if (RootController.Instance == null)
            {
                Debug.LogWarningFormat("[{0}] Tried to push save game to the cloud, but found no RootController", LogTag);
                return;
            }

            // The counter is raised before the push, so a device at 5 sends 6 as its last known
            // index in the metadata.
            ++DeviceSaveIndex;

            Authenticator.TryAuthenticated(() =>
            {
                // If login fails, the callback still runs so that callers waiting on the sync
                // continue.
                if (Authenticator.IsLoggedIn)
                {
                    PushCloudSaveData(StorageLifecycle.Game.ToString(), CreateLocalMetaData(), save == null ? RootController.Instance.GetPlayerStorageString() : save, callback);
                }
                else if (callback != null)
                {
                    callback();
                }
            });
        }


        #region Tricky part

        private Dictionary<string, string> CreateLocalMetaData()
        {
            var metaData = new Dictionary<string, string>();
            metaData.Add(CloudSaveDeviceNameKey, SystemInfo.deviceModel);
            metaData.Add(CloudSaveDeviceIDKey, DeviceInfo.UniqueID);
            metaData.Add(CloudSaveLastKnownIndexKey, DeviceSaveIndex.ToString());

            return metaData;
        }

        /// <summary>
        /// Reports a conflict when the cloud lists a device the local map lacks, or a higher count
        /// for any device; local {A:3} against cloud {A:3, B:1} conflicts on B, and cloud {A:4}
        /// conflicts on A. It stops at the first such device, and an empty cloud map gives no
        /// conflict.
        /// </summary>
        private bool HasConflictWithLocalGame(Dictionary<string, long> deviceSyncIndices)
        {
            bool conflict = false;
            string remoteDeviceId = string.Empty;
            long actualIndex = -1;
            long lastKnownIndex = 0;

            foreach (var index in deviceSyncIndices)
            {
                conflict = !_cloudSaveDeviceIndices.ContainsKey(index.Key) || index.Value > _cloudSaveDeviceIndices[index.Key];

                if (conflict)
                {
                    remoteDeviceId = index.Key;
                    actualIndex = index.Value;
                    // Leaves lastKnownIndex at 0 when the device is absent locally, for the log
                    // line.
                    _cloudSaveDeviceIndices.TryGetValue(index.Key, out lastKnownIndex);
                    break;
                }
            }

            if (conflict)
            {
                Debug.LogFormat("[{0}] Conflict with local game detected:\nLocal  deviceID = {1}\nRemote deviceID = {2}\nlastKnownIndex  = {3}\nactualIndex     = {4}", LogTag, DeviceInfo.UniqueID, remoteDeviceId, lastKnownIndex, actualIndex);
            }

            return conflict;
        }

        private void SetKnownDeviceSaveIndices(Dictionary<string, long> saveIndices)
        {
            ReplacingDeviceSaveIndices = saveIndices;
        }

        private string GetDeviceId(Dictionary<string, string> metaData)
        {
            return metaData.ContainsKey(CloudSaveDeviceIDKey) ? metaData[CloudSaveDeviceIDKey] : string.Empty;
        }

        private long GetLastKnownIndex(Dictionary<string, string> metaData)
        {
            // Returns 0 when the key is absent; a value that is not a number makes long.Parse
            // throw.
            return metaData.ContainsKey(CloudSaveLastKnownIndexKey) ? long.Parse(metaData[CloudSaveLastKnownIndexKey]) : 0;
        }

        #endregion

        #region Constants and private vars

        private const string LogTag = "CloudSave";
        private const string CloudSaveLastKnownIndexKey = "CloudSaveLastKnownIndex";
        private const string CloudSaveDeviceIDKey = "CloudSaveDeviceID";
        private const string CloudSaveDeviceNameKey = "CloudSaveDeviceName";
        private const string CloudSaveDeviceSyncIndicesKey = "CloudSaveDeviceSyncIndices";
        #endregion
    }
}
