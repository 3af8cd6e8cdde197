// Stand-in for the game server: the cloud save events (cloud code of the cloud save), state in memory.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Server
{
    /// <summary>
    /// Keeps, per player and DataID, the last pushed save: its data text, its metadata, when it
    /// came, and for each device that pushed the index that device last sent. Fetch answers the
    /// metadata, pull the data as well.
    /// </summary>
    internal static class CloudSaveEvents
    {
        /// <summary>Metadata key the game puts its device id under.</summary>
        private const string DeviceIdKey = "CloudSaveDeviceID";

        /// <summary>Metadata key the game puts the device's save index under.</summary>
        private const string LastKnownIndexKey = "CloudSaveLastKnownIndex";

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly Dictionary<string, CloudSave> Saves = new Dictionary<string, CloudSave>();

        public static void Register(Dictionary<string, Action<ServerEvent>> handlers)
        {
            handlers["CloudSaveFetchMetaData"] = FetchMetaData;
            handlers["CloudSavePullData"] = PullData;
            handlers["CloudSavePushData"] = PushData;
        }

        public static void Reset()
        {
            Saves.Clear();
        }

        private static void FetchMetaData(ServerEvent e)
        {
            string dataId = e.RequireString("DataID");
            if (e.Error.BaseData.Count == 0)
                Answer(e, Find(e.Player, dataId), false);
        }

        private static void PullData(ServerEvent e)
        {
            string dataId = e.RequireString("DataID");
            if (e.Error.BaseData.Count == 0)
                Answer(e, Find(e.Player, dataId), true);
        }

        /// <summary>
        /// Replaces the save. A device index in the metadata that is not a number fails the push;
        /// metadata without a device id leaves the device indices as they are.
        /// </summary>
        private static void PushData(ServerEvent e)
        {
            string dataId = e.RequireString("DataID");
            string data = e.Attributes.GetString("Data");
            if (data == null)
                e.Fail("Data", "REQUIRED");
            GSData metaData = e.Attributes.GetGSData("MetaData") ?? new GSData();
            string deviceId = metaData.GetString(DeviceIdKey);
            long index = 0;
            if (!string.IsNullOrEmpty(deviceId) && !long.TryParse(metaData.GetString(LastKnownIndexKey), out index))
                e.Fail("MetaData", "INVALID");
            if (e.Error.BaseData.Count > 0)
                return;

            string key = Key(e.Player, dataId);
            CloudSave save;
            if (!Saves.TryGetValue(key, out save))
            {
                save = new CloudSave();
                Saves[key] = save;
            }
            save.Data = data;
            save.MetaData = new Dictionary<string, object>(metaData.BaseData);
            save.SyncDate = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
            if (!string.IsNullOrEmpty(deviceId))
                save.DeviceSyncIndices[deviceId] = index;
        }

        /// <summary>
        /// HasSyncData, and when there is a save: LastSyncDate (ms since 1970 UTC), LastSyncDateDiff
        /// (that date minus the server's now, in ms, so a client can place it on its own clock),
        /// LastSyncMetaData, DeviceSyncIndices and, for a pull, LastSyncData.
        /// </summary>
        private static void Answer(ServerEvent e, CloudSave save, bool withData)
        {
            e.ScriptData.BaseData["HasSyncData"] = save != null;
            if (save == null)
                return;
            long now = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
            e.ScriptData.BaseData["LastSyncDate"] = save.SyncDate;
            e.ScriptData.BaseData["LastSyncDateDiff"] = save.SyncDate - now;
            e.ScriptData.BaseData["LastSyncMetaData"] = new Dictionary<string, object>(save.MetaData);
            Dictionary<string, object> indices = new Dictionary<string, object>();
            foreach (KeyValuePair<string, long> device in save.DeviceSyncIndices)
                indices[device.Key] = device.Value;
            e.ScriptData.BaseData["DeviceSyncIndices"] = indices;
            if (withData)
                e.ScriptData.BaseData["LastSyncData"] = save.Data;
        }

        private static CloudSave Find(ServerPlayer player, string dataId)
        {
            CloudSave save;
            return Saves.TryGetValue(Key(player, dataId), out save) ? save : null;
        }

        private static string Key(ServerPlayer player, string dataId)
        {
            return player.UserId + "/" + dataId;
        }

        private class CloudSave
        {
            public string Data;
            public Dictionary<string, object> MetaData;
            public long SyncDate;
            public readonly Dictionary<string, long> DeviceSyncIndices = new Dictionary<string, long>();
        }
    }
}
