/*
 * Wraps three GameSparks log-event requests that fetch a save's metadata, pull its data, and push
 * new data under a save id. Each request is sent only while GameSparks is available and the player
 * is authenticated. Replies come back as result objects that read typed values out of the
 * response's script data by fixed server keys. Fetch and pull always reach their callback, even on
 * error or when offline, with an error and empty data. Push only logs the outcome and calls back
 * once a reply arrives. After Delete has run, late replies are dropped and no callback fires.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using GameSparks.Core;
using GameSparks.Api.Responses;

using UnityTools = MELROREN.Utilities.EventTools;

namespace GameSparks {
	public class GameSparksCloudSaveController : GameSparksControllerBase {

		/// <summary>
		/// Reads fields from the server's script data on demand. Each getter in this class treats a
		/// missing key as absent rather than throwing.
		/// </summary>
		public class CloudSaveMetaDataResult : Result {

			protected GSData data;

			public CloudSaveMetaDataResult(GSError error, GSData scriptData) : base(error) {
				data = scriptData;
			}

			public bool HasSyncData() {
				bool? hasSyncData = data.GetBoolean(ServerHasSyncDataKey);
				// A stored false and a missing key both give false.
				return hasSyncData.HasValue && hasSyncData.Value;
			}

			public DateTime? LastSyncDate() {
				long? lastSyncDate = data.GetLong(ServerLastSyncDateKey);
				// The server value is milliseconds since the Unix epoch in UTC, so 1500 becomes
				// Epoch plus 1.5 seconds.
				return lastSyncDate.HasValue ? Epoch.AddMilliseconds(lastSyncDate.Value) : (DateTime?)null;
			}

			public TimeSpan? LastSyncDateDiff() {
				long? lastSyncDateDiff = data.GetLong(ServerLastSyncDateDiffKey);
				// Uses the same millisecond unit as LastSyncDate, but returns a span, so 90000
				// gives 1.5 minutes.
				return lastSyncDateDiff.HasValue ? TimeSpan.FromMilliseconds(lastSyncDateDiff.Value) : (TimeSpan?)null;
			}

			public Dictionary<string, string> LastSyncMetaData() {
				Dictionary<string, string> metaData = new Dictionary<string, string>();
				GSData gsData = data.GetGSData(ServerLastSyncMetaDataKey);
				if(gsData == null) {
					return metaData;
				}
				foreach(var kvp in gsData.BaseData) {
					// Each value becomes whatever its ToString returns, so callers always get text
					// regardless of the stored type.
					metaData.Add(kvp.Key, kvp.Value.ToString());
				}
				return metaData;
			}

			public Dictionary<string, long> DeviceSyncIndices() {
				Dictionary<string, long> deviceSyncIndices = new Dictionary<string, long>();
				GSData gsData = data.GetGSData(ServerDeviceSyncIndicesKey);
				if(gsData == null) {
					return deviceSyncIndices;
				}
				foreach(var kvp in gsData.BaseData) {
					// Each value is read back through its text form, so one that isn't a whole
					// number within long range makes long.Parse throw.
					deviceSyncIndices.Add(kvp.Key, long.Parse(kvp.Value.ToString()));
				}
				return deviceSyncIndices;
			}
		}

		/// <summary>
		/// Pull results carry the save payload itself in addition to the metadata that fetch
		/// results expose.
		/// </summary>
		public class CloudSaveDataResult : CloudSaveMetaDataResult {
			public CloudSaveDataResult(GSError error, GSData scriptData) : base(error, scriptData) { }

			public string LastSyncData() {
				return data.GetString(ServerLastSyncDataKey);
			}
		}

		private const string ServerHasSyncDataKey = "HasSyncData";
		private const string ServerLastSyncDateKey = "LastSyncDate";
		private const string ServerLastSyncDateDiffKey = "LastSyncDateDiff";
		private const string ServerLastSyncMetaDataKey = "LastSyncMetaData";
		private const string ServerLastSyncDataKey = "LastSyncData";
		private const string ServerDeviceSyncIndicesKey = "DeviceSyncIndices";

		private static readonly string Tag = "CloudSave";

		/// <summary>
		/// Set by Delete and checked first in each reply handler, so a deleted controller never
		/// invokes callbacks.
		/// </summary>
		protected bool Destroyed { get; private set; }

		/// <summary>
		/// Subclasses restore state through the virtual Deserialize, which runs inside this base
		/// constructor, before a subclass's own constructor body.
		/// </summary>
		public GameSparksCloudSaveController(Dictionary<string, object> storage) {
			Deserialize(storage);
		}

		public virtual Dictionary<string, object> Serialize() {
			return new Dictionary<string, object>();
		}

		protected virtual void Deserialize(Dictionary<string, object> storage) { }

		public virtual void Delete() {
			Destroyed = true;
		}

		public void FetchCloudSaveMetaData(string id, System.Action<CloudSaveMetaDataResult> callback) {
			if(GS.Available && GS.Authenticated) {
				new GameSparks.Api.Requests.LogEventRequest_CloudSaveFetchMetaData()
					.Set_DataID(id)
					.SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
					.SetDurable(false)
					.Send((LogEventResponse response) =>
					{
						if(Destroyed) {
							return;
						}
						LogErrors(response);

						// On error the caller gets the mapped error with empty data, so the
						// getters report nothing synced instead of throwing.
						if(response.HasErrors) {
							Result result = FormulateResult(response);
							UnityTools.Fire(callback, new CloudSaveMetaDataResult(result.Error, new GameSparks.Core.GSData()));
							return;
						}
						CloudSaveMetaDataResult dataResult = new CloudSaveMetaDataResult(GSError.None, response.ScriptData);
						UnityTools.Fire(callback, dataResult);
					});
			} else {
				// Offline or unauthenticated calls answer at once with NoConnection and send
				// nothing.
				UnityTools.Fire(callback, new CloudSaveMetaDataResult(GSError.NoConnection, new GameSparks.Core.GSData()));
			}
		}

		public void PullCloudSaveData(string id, System.Action<CloudSaveDataResult> callback) {
			if(GS.Available && GS.Authenticated) {
				new GameSparks.Api.Requests.LogEventRequest_CloudSavePullData()
					.Set_DataID(id)
					.SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
					.SetDurable(false)
					.Send((LogEventResponse response) =>
					{
						if(Destroyed) {
							return;
						}
						LogErrors(response);

						if(response.HasErrors) {
							Result result = FormulateResult(response);
							UnityTools.Fire(callback, new CloudSaveDataResult(result.Error, new GameSparks.Core.GSData()));
							return;
						}
						CloudSaveDataResult dataResult = new CloudSaveDataResult(GSError.None, response.ScriptData);
						UnityTools.Fire(callback, dataResult);
					});
			} else {
				UnityTools.Fire(callback, new CloudSaveDataResult(GSError.NoConnection, new GameSparks.Core.GSData()));
			}
		}

		/// <summary>
		/// Unlike fetch and pull, nothing is sent and the callback never runs when GameSparks is
		/// unavailable or unauthenticated. When a reply does arrive, the callback runs whether or
		/// not it holds errors.
		/// </summary>
		public void PushCloudSaveData(string id, Dictionary<string, string> metadata, string data, System.Action callback = null) {
			if(GS.Available && GS.Authenticated) {
				Debug.LogFormat("[{0}] Pushing data for savegame '{1}'.", Tag, id);
				new GameSparks.Api.Requests.LogEventRequest_CloudSavePushData()
					.Set_DataID(id)
					.Set_MetaData(ToGSData(metadata))
					.Set_Data(data)
					.SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
					.SetDurable(false)
					.Send((LogEventResponse response) =>
					{
						if(Destroyed) {
							return;
						}
						LogErrors(response);

						UnityTools.Fire(callback);
					});
			}
		}

		private GSData ToGSData(Dictionary<string, string> dict) {
			GSData data = new GSData();
			// Values are stored as strings, matching how LastSyncMetaData reads them back with
			// ToString.
			foreach(var item in dict) {
				data.BaseData.Add(item.Key, item.Value);
			}
			return data;
		}
	}
}
