// Stand-in for the game server: the friends feed events (cloud code of the feed), state in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Server
{
    /// <summary>
    /// Records feed entries (card unlocks, upgrades, requests) and answers the feed fetch. An entry
    /// is {Id, UserId, Created (ms since 1970 UTC), Type, Data}, Data holding the event's fields.
    /// </summary>
    internal static class FeedEvents
    {
        private const int FeedLength = 50;

        private const string CardRequestType = "CardRequest";

        private const string OpenStatus = "Open";

        private const string ClaimedStatus = "Claimed";

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly List<FeedEntry> Entries = new List<FeedEntry>();

        public static void Register(Dictionary<string, Action<ServerEvent>> handlers)
        {
            handlers["CardUpgraded"] = CardUpgraded;
            handlers["CardUnlocked"] = CardUnlocked;
            handlers["CardRequested"] = CardRequested;
            handlers["CardDonated"] = CardDonated;
            handlers["CardRequestsClaimed"] = CardRequestsClaimed;
            handlers["FeedFetch"] = FeedFetch;
        }

        public static void Reset()
        {
            Entries.Clear();
        }

        private static void CardUpgraded(ServerEvent e)
        {
            string cardName = e.RequireString("CardName");
            long cardLevel = e.RequireNumber("CardLevel");
            if (e.Error.BaseData.Count == 0)
                Add(e.Player, "CardUpgrade", new Dictionary<string, object> { { "CardName", cardName }, { "CardLevel", cardLevel } });
        }

        private static void CardUnlocked(ServerEvent e)
        {
            string cardName = e.RequireString("CardName");
            string source = e.RequireString("Source");
            if (e.Error.BaseData.Count == 0)
                Add(e.Player, "CardUnlock", new Dictionary<string, object> { { "CardName", cardName }, { "Source", source } });
        }

        /// <summary>Answers with the new entry as scriptData "data".</summary>
        private static void CardRequested(ServerEvent e)
        {
            string cardName = e.RequireString("CardName");
            long amountNeeded = e.RequireNumber("AmountNeeded");
            if (e.Error.BaseData.Count == 0 && amountNeeded <= 0)
                e.Fail("AmountNeeded", "INVALID");
            if (e.Error.BaseData.Count > 0)
                return;
            FeedEntry entry = Add(e.Player, CardRequestType, new Dictionary<string, object>
            {
                { "CardName", cardName },
                { "AmountNeeded", amountNeeded },
                { "AmountDonated", 0L },
                { "RequestStatus", OpenStatus },
                { "DonatedData", new List<object>() }
            });
            e.ScriptData.BaseData["data"] = entry.ToData();
        }

        /// <summary>One copy for another player's open request that is not yet filled.</summary>
        private static void CardDonated(ServerEvent e)
        {
            string requestId = e.RequireString("RequestId");
            if (e.Error.BaseData.Count > 0)
                return;
            FeedEntry entry = FindRequest(requestId);
            if (entry == null)
            {
                e.Fail("RequestId", "INVALID");
                return;
            }
            if (entry.UserId == e.Player.UserId)
            {
                e.Fail("RequestId", "IS_SELF");
                return;
            }
            long donated = Convert.ToInt64(entry.Data["AmountDonated"]);
            if ((string)entry.Data["RequestStatus"] != OpenStatus || donated >= Convert.ToInt64(entry.Data["AmountNeeded"]))
            {
                e.Fail("RequestId", "CLOSED");
                return;
            }
            entry.Data["AmountDonated"] = donated + 1;
            List<object> donors = (List<object>)entry.Data["DonatedData"];
            foreach (Dictionary<string, object> donor in donors)
            {
                if ((string)donor["UserId"] == e.Player.UserId)
                {
                    donor["Amount"] = Convert.ToInt64(donor["Amount"]) + 1;
                    return;
                }
            }
            donors.Add(new Dictionary<string, object> { { "UserId", e.Player.UserId }, { "Amount", 1L } });
        }

        /// <summary>Closes the sender's own open requests; any id that is not one of them fails the whole claim.</summary>
        private static void CardRequestsClaimed(ServerEvent e)
        {
            GSData wrapper = e.Attributes.GetGSData("RequestIds");
            IEnumerable ids = null;
            if (wrapper != null && wrapper.BaseData.ContainsKey("RequestIds"))
                ids = wrapper.BaseData["RequestIds"] as IEnumerable;
            if (ids == null || ids is string)
            {
                e.Fail("RequestIds", "REQUIRED");
                return;
            }
            List<FeedEntry> claimed = new List<FeedEntry>();
            foreach (object id in ids)
            {
                FeedEntry entry = FindRequest(id as string);
                if (entry == null || entry.UserId != e.Player.UserId)
                {
                    e.Fail("RequestIds", "INVALID");
                    return;
                }
                if ((string)entry.Data["RequestStatus"] != OpenStatus)
                {
                    e.Fail("RequestIds", "CLAIMED");
                    return;
                }
                claimed.Add(entry);
            }
            foreach (FeedEntry entry in claimed)
                entry.Data["RequestStatus"] = ClaimedStatus;
        }

        /// <summary>
        /// "Feed": the latest entries of all players, newest first. "Requests": the sender's own
        /// open card requests, newest first.
        /// </summary>
        private static void FeedFetch(ServerEvent e)
        {
            List<object> feed = new List<object>();
            List<object> requests = new List<object>();
            for (int i = Entries.Count - 1; i >= 0; i--)
            {
                FeedEntry entry = Entries[i];
                if (feed.Count < FeedLength)
                    feed.Add(entry.ToData());
                if (entry.Type == CardRequestType && entry.UserId == e.Player.UserId && (string)entry.Data["RequestStatus"] == OpenStatus)
                    requests.Add(entry.ToData());
            }
            e.ScriptData.BaseData["Feed"] = feed;
            e.ScriptData.BaseData["Requests"] = requests;
        }

        private static FeedEntry Add(ServerPlayer player, string type, Dictionary<string, object> data)
        {
            FeedEntry entry = new FeedEntry
            {
                Id = GameServer.NewId(),
                UserId = player.UserId,
                Created = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds,
                Type = type,
                Data = data
            };
            Entries.Add(entry);
            return entry;
        }

        private static FeedEntry FindRequest(string id)
        {
            return Entries.Find(x => x.Id == id && x.Type == CardRequestType);
        }

        private class FeedEntry
        {
            public string Id;
            public string UserId;
            public long Created;
            public string Type;
            public Dictionary<string, object> Data;

            /// <summary>The entry as sent; serialized on sending, so later changes are not shared.</summary>
            public GSData ToData()
            {
                return new GSData(new Dictionary<string, object>
                {
                    { "Id", Id },
                    { "UserId", UserId },
                    { "Created", Created },
                    { "Type", Type },
                    { "Data", Data }
                });
            }
        }
    }
}
