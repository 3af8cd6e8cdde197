using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// Base of the friends feed: fetches the feed and the player's own card requests from the
    /// server and keeps them as typed entries, which the subclass builds from each entry's type.
    /// </summary>
    public abstract class FeedController : GameSparksControllerBase
    {
        /// <summary>
        /// Thrown by an entry that this game version cannot show (for example an unknown card);
        /// the entry is left out.
        /// </summary>
        public class UnsupportedEntryException : Exception
        {
        }

        /// <summary>
        /// One feed entry: the envelope every type shares (id, author, creation time) and
        /// EntryData, the fields of its type.
        /// </summary>
        public class Entry
        {
            public Entry(GSData scriptData)
            {
                string entryId = scriptData.GetString(IdJsonKey);
                string userId = scriptData.GetString(UserIdJsonKey);
                long? created = scriptData.GetLong(CreatedJsonKey);
                GSData entryData = scriptData.GetGSData(DataJsonKey);

                bool parsedNeededData = !String.IsNullOrEmpty(entryId) &&
                                        !String.IsNullOrEmpty(userId) &&
                                        created.HasValue &&
                                        entryData != null;
                if (!parsedNeededData)
                {
                    throw new InvalidJsonException(scriptData.JSON,
                        string.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));
                }

                EntryId = entryId;
                UserId = userId;
                // The creation time arrives as milliseconds since Epoch.
                TimeCreatedUtc = Epoch.AddMilliseconds(created.Value);
                EntryData = entryData;
            }

            public string EntryId { get; private set; }
            public string UserId { get; private set; }
            public DateTime TimeCreatedUtc { get; private set; }
            public GSData EntryData { get; private set; }
        }

        protected FeedController(GameSparksAuthenticator authenticator)
        {
            Authenticator = authenticator;
            FriendsFeedCache = new List<Entry>();
            RequestCache = new List<Entry>();
        }

        protected GameSparksAuthenticator Authenticator { get; private set; }

        /// <summary>
        /// The feed as last fetched, newest first, plus the requests the player made since.
        /// </summary>
        public List<Entry> FriendsFeedCache { get; private set; }

        /// <summary>
        /// The player's own open card requests. An entry that is also in the feed is the same
        /// instance there.
        /// </summary>
        public List<Entry> RequestCache { get; private set; }

        /// <summary>
        /// Replaces both caches with the server's feed. Without a login the result is NotLoggedIn
        /// and nothing is sent; on failure the caches are kept.
        /// </summary>
        public void FetchFeed(Action<Result> callback)
        {
            if (!Authenticator.IsLoggedIn)
            {
                EventTools.Fire(callback, new Result(GSError.NotLoggedIn));
                return;
            }

            Authenticator.TryAuthenticated(() =>
            {
                new LogEventRequest_FeedFetch()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Send((response) =>
                {
                    Result result = FormulateResult(response);
                    if (!result.Success)
                    {
                        LogErrors(response);
                    }
                    else
                    {
                        GSData scriptData = response.ScriptData ?? new GSData();
                        FriendsFeedCache.Clear();
                        FriendsFeedCache.AddRange(CreateEntries(scriptData.GetGSDataList(FeedJsonKey), null));
                        RequestCache.Clear();
                        RequestCache.AddRange(CreateEntries(scriptData.GetGSDataList(RequestsJsonKey), FriendsFeedCache));
                    }

                    EventTools.Fire(callback, result);
                });
            });
        }

        /// <summary>
        /// Returns null for an entry it cannot make.
        /// </summary>
        protected abstract Entry CreateEntryFromType(string entryType, GSData scriptData);

        /// <summary>
        /// Entries without a type, and those the subclass cannot make, are left out. An entry
        /// already in known is taken from there.
        /// </summary>
        private List<Entry> CreateEntries(List<GSData> entriesData, List<Entry> known)
        {
            List<Entry> entries = new List<Entry>();
            if (entriesData == null)
            {
                return entries;
            }

            foreach (GSData entryData in entriesData)
            {
                string entryId = entryData.GetString(IdJsonKey);
                Entry entry = known != null ? known.Find(x => x.EntryId == entryId) : null;
                if (entry == null)
                {
                    string entryType = entryData.GetString(TypeJsonKey);
                    if (String.IsNullOrEmpty(entryType))
                    {
                        Debug.LogErrorFormat("[GS] Feed entry without a type:\n{0}", entryData.JSON);
                        continue;
                    }

                    entry = CreateEntryFromType(entryType, entryData);
                }

                if (entry != null)
                {
                    entries.Add(entry);
                }
            }

            return entries;
        }

        #region Data Keys

        private const string FeedJsonKey = "Feed";
        private const string RequestsJsonKey = "Requests";
        private const string IdJsonKey = "Id";
        private const string UserIdJsonKey = "UserId";
        private const string CreatedJsonKey = "Created";
        private const string TypeJsonKey = "Type";
        private const string DataJsonKey = "Data";

        #endregion Data Keys
    }
}
