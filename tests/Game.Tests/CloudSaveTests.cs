/*
 * Checks the game's cloud save against the in-process server: pushes made by this device, pushes
 * made as another install of the same player, the conflict this raises and both answers to its
 * alert, and when the routine syncs. Helpers register a player, pull the cloud copy, read the push
 * index the cloud keeps per device, and push a save with another device's metadata. Tests then
 * advance EngineLoop by seconds and read the results back. Each test resets the engine loop and
 * server and uses its own temporary save folder; afterwards the root controller and folder are
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using GameSparks.Server;
using IXBERO.AlertSystem;
using IXBERO.Storage;
using MELROREN;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CloudSaveTests : IDisposable
    {
        /// <summary>
        /// The device ID used for pushes made as the other install; it appears as a key of the
        /// cloud's per-device indices.
        /// </summary>
        private const string OtherDevice = "other-device";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cloud-tests-" + Guid.NewGuid().ToString("N"));

        public CloudSaveTests()
        {
            EngineLoop.Reset();
            // Set before any game starts, so every save goes to this test's folder.
            Application.persistentDataPath = _folder;
            GameServer.Reset();
        }

        public void Dispose()
        {
            RootController.Delete();
            EngineLoop.Reset();
            GameServer.Reset();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private static MELRORENGameSparksCloudSaveController CloudSave
        {
            get { return RootController.Instance.GameSparksControllerGame.CloudSaveController; }
        }

        private static void Register()
        {
            GameSparksControllerForever forever = RootController.Instance.GameSparksControllerForever;
            // Registering needs the server available; up to six seconds are allowed for that.
            Assert.True(EngineLoop.RunUntil(() => GS.Available, 6.0f));
            // Other stays unless the callback runs, so a missing answer fails like an error.
            GSError error = GSError.Other;
            forever.Authenticator.Register("Ann", "ann", "secret", r => error = r.Error);
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.None, error);
        }

        /// <summary>The cloud copy of the game as the server answers a pull.</summary>
        private static GameSparksCloudSaveController.CloudSaveDataResult Pull()
        {
            GameSparksCloudSaveController.CloudSaveDataResult result = null;
            // Pulls under the Game data ID, the same one PushFromOtherDevice writes.
            CloudSave.PullCloudSaveData("Game", r => result = r);
            Assert.True(EngineLoop.RunUntil(() => result != null, 1.0f));
            Assert.True(result.Success);
            return result;
        }

        /// <summary>The index the cloud knows for this device: how many pushes it made.</summary>
        private static long PushesOfThisDevice()
        {
            long pushes;
            // A device that never pushed has no entry, which counts as 0 pushes.
            return Pull().DeviceSyncIndices().TryGetValue(DeviceInfo.UniqueID, out pushes) ? pushes : 0;
        }

        /// <summary>Another install of the same player pushes its save, as the game would.</summary>
        private static void PushFromOtherDevice(string data, long index)
        {
            GSData metaData = new GSData();
            metaData.BaseData["CloudSaveDeviceName"] = "Tablet";
            metaData.BaseData["CloudSaveDeviceID"] = OtherDevice;
            metaData.BaseData["CloudSaveLastKnownIndex"] = index.ToString();
            bool pushed = false;
            new LogEventRequest_CloudSavePushData().Set_DataID("Game").Set_MetaData(metaData).Set_Data(data)
                .Send(r => pushed = !r.HasErrors);
            Assert.True(EngineLoop.RunUntil(() => pushed, 1.0f));
        }

        private static bool HasConflict()
        {
            bool? conflict = null;
            // The callback's second argument tells whether there is a conflict; the nullable stays
            // null until it arrives.
            CloudSave.FetchCloudSaveMetaData((meta, c) => conflict = c);
            Assert.True(EngineLoop.RunUntil(() => conflict.HasValue, 1.0f));
            return conflict.Value;
        }

        /// <summary>The alert's answer button with that label ("Yes" or "No").</summary>
        internal static void Answer(GenericAlert alert, string label)
        {
            foreach (Transform child in alert.transform.Find("Buttons"))
            {
                // Inactive buttons are skipped, so only an answer the alert offers is pressed.
                if (child.gameObject.activeSelf && child.GetComponentInChildren<Text>().text == label)
                {
                    child.GetComponent<Button>().OnPointerClick(new PointerEventData(null));
                    return;
                }
            }
            // Reached when no active button carries that label, which fails the test.
            throw new InvalidOperationException("No button " + label);
        }

        [Fact]
        public void AGameIsPushedToTheCloudAndAnotherDevicesNewerSaveIsTakenAfterTheConflictAlertsYes()
        {
            TestGame.SaveBattleTutorialsFinished();
            Host.Scenes.Start();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 20.0f));
            Register();
            RootController.Instance.Player.AddCoins(5);
            // Eleven seconds is longer than the ten-second sync wait, so the change gets pushed.
            EngineLoop.RunSeconds(11.0f);

            var pushed = Pull();
            Assert.True(pushed.HasSyncData());
            // The push carries this device's name, Headless in the test host.
            Assert.Equal("Headless", pushed.LastSyncMetaData()["CloudSaveDeviceName"]);
            var save = Storage.StringToDict(pushed.LastSyncData());
            // 205 coins means the 5 just added are in the pushed save.
            Assert.Equal(205L, Convert.ToInt64(((Dictionary<string, object>)save["Player"])["Coins"]));

            ((Dictionary<string, object>)save["Player"])["Coins"] = 999;
            // The edited save, now with 999 coins, is pushed as the other device having seen index
            // 1.
            PushFromOtherDevice(Storage.DictToString(save), 1);
            GenericAlert alert = AlertController.Instance.GetAlert<GenericAlert>();
            RootController first = RootController.Instance;
            // Pausing and resuming makes the game check the cloud again, which brings up the
            // conflict alert within eleven seconds.
            EngineLoop.ApplicationPause(true);
            EngineLoop.ApplicationPause(false);
            Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Shown, 11.0f));

            Answer(alert, "Yes");
            // Yes takes the other device's save: the game starts over with a new RootController
            // and with Main loaded alone.
            Assert.True(EngineLoop.RunUntil(() => RootController.Instance != first && RootController.Instance != null
                && SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 30.0f));
            Assert.Equal(999, RootController.Instance.Player.Coins);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void NoSyncWhileLoggedOutAndChangesWithinTenSecondsOfASyncFoldIntoOneLaterSync()
        {
            using (new TestGame())
            {
                // The routine that syncs on changes runs on its own GameObject.
                new GameObject("CloudSave").AddComponent<CloudSaveRoutineController>();
                Register();
                RootController.Instance.GameSparksControllerForever.Authenticator.Logout();
                RootController.Instance.Player.AddCoins(1);
                // The coin added while logged out waits eleven seconds, yet nothing reaches the
                // cloud, as the pull after logging back in shows.
                EngineLoop.RunSeconds(11.0f);
                GSError error = GSError.Other;
                RootController.Instance.GameSparksControllerForever.Authenticator.Login("ann", "secret", r => error = r.Error);
                EngineLoop.RunSeconds(0.1f);
                Assert.Equal(GSError.None, error);
                Assert.False(Pull().HasSyncData());

                RootController.Instance.Player.AddCoins(1);
                EngineLoop.RunSeconds(11.0f);
                // Logged in, a change is synced after the wait: one push.
                Assert.Equal(1, PushesOfThisDevice());

                // Right after a sync: a change, another change and a resume make one sync, 10 s on.
                RootController.Instance.Player.AddCoins(1);
                RootController.Instance.Player.AddCoins(1);
                EngineLoop.ApplicationPause(true);
                EngineLoop.ApplicationPause(false);
                EngineLoop.RunSeconds(5.0f);
                // Five seconds in, the changes and the resume have not been pushed yet.
                Assert.Equal(1, PushesOfThisDevice());
                EngineLoop.RunSeconds(6.0f);
                // By eleven seconds they have gone out together as a single second push.
                Assert.Equal(2, PushesOfThisDevice());
                // 204 coins: all four added coins, including the one added while logged out, are
                // in the last push.
                Assert.Equal(204L, Convert.ToInt64(((Dictionary<string, object>)Storage.StringToDict(Pull().LastSyncData())["Player"])["Coins"]));
                Assert.Empty(EngineLoop.Exceptions);
            }
        }

        [Fact]
        public void AnOfflineSyncThenAnOnlineOneRaisesNoConflict()
        {
            using (new TestGame())
            {
                Register();
                // An alert controller is made so that a conflict would have an alert to show.
                GenericAlert alert = Host.Alerts.MakeController(Host.Alerts.MakeGenericAlertPrefab()).GetAlert<GenericAlert>();
                CloudSave.SynchronizeCloudSave();
                EngineLoop.RunSeconds(0.2f);
                GameServer.Online = false;
                // This second sync runs while the server is offline.
                CloudSave.SynchronizeCloudSave();
                EngineLoop.RunSeconds(0.2f);
                GameServer.Online = true;
                // Back online, the client must reconnect and authenticate again within ten seconds
                // before the third sync.
                Assert.True(EngineLoop.RunUntil(() => GS.Available && GS.Authenticated, 10.0f));
                CloudSave.SynchronizeCloudSave();
                EngineLoop.RunSeconds(0.2f);
                Assert.Equal(AlertStatus.Hidden, alert.Status);
                // The alert stayed hidden and the index reached 3, so the offline sync also
                // counted as this device's own push and raised no conflict.
                Assert.Equal(3, PushesOfThisDevice());
                Assert.Empty(EngineLoop.Exceptions);
            }
        }

        [Fact]
        public void OnlyPushesThisDeviceHasNotSeenConflictAndKeepingTheLocalGameLearnsThem()
        {
            using (TestGame game = new TestGame())
            {
                Register();
                CloudSave.SynchronizeCloudSave();
                EngineLoop.RunSeconds(0.2f);
                Assert.Equal(1, PushesOfThisDevice());
                // Its own push is no conflict, also after the map went through storage.
                game.Restart();
                Assert.True(EngineLoop.RunUntil(() => GS.Available, 1.0f));
                Assert.False(HasConflict());

                string otherSave = Pull().LastSyncData();
                // The cloud's own copy is pushed back as the other device, so only the device and
                // index, not the data, cause the conflict.
                PushFromOtherDevice(otherSave, 1);
                Assert.True(HasConflict());

                // "No" keeps the local game: it is pushed, and the other device's push is known.
                GenericAlert alert = Host.Alerts.MakeController(Host.Alerts.MakeGenericAlertPrefab()).GetAlert<GenericAlert>();
                CloudSave.SynchronizeCloudSave();
                Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Shown, 1.0f));
                Answer(alert, "No");
                EngineLoop.RunSeconds(0.2f);
                var indices = Pull().DeviceSyncIndices();
                // This device's index rises to 2 with the local push, and the other device's index
                // 1 is now recorded.
                Assert.Equal(2, indices[DeviceInfo.UniqueID]);
                Assert.Equal(1, indices[OtherDevice]);
                Assert.False(HasConflict());

                // A known device with a higher index than the one seen is a conflict again.
                PushFromOtherDevice(otherSave, 2);
                Assert.True(HasConflict());
                Assert.Empty(EngineLoop.Exceptions);
            }
        }
    }
}
