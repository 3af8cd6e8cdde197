/*
 * Reports card events (upgrades, unlocks, requests, donations and claims) to GameSparks as durable
 * log events, and turns server feed data into typed entry objects. Each Notify method runs its
 * request inside Authenticator.TryAuthenticated and logs failures through the base class helpers.
 * A card request that succeeds is parsed from the response and added to both FriendsFeedCache and
 * RequestCache. GetUnclaimedRequests and CanDonate read those cached CardRequestEntry objects to
 * decide what the player may claim or donate to. CreateEntryFromType maps a trimmed type string to
 * one of the nested entry classes, each of which checks its own required fields when it is built.
 */
using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.Track;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.GameSparks
{
    public class MELRORENFeedController : FeedController
    {
        public MELRORENFeedController(GameSparksAuthenticator authenticator) : base(authenticator)
        {
        }

        /// <summary>
        /// Set to true just before a card request is authenticated and sent, and cleared as the
        /// first step of its response handler, so callers can tell that a request is still in
        /// flight.
        /// </summary>
        public bool PendingRequestResponse { get; private set; }

        public void NotifyCardUpgraded(string cardName, long cardLevel)
        {
            // The check runs before TryAuthenticated, so a logged-out player sends nothing and no
            // callback is queued.
            if (!Authenticator.IsLoggedIn)
            {
                Debug.LogWarning("Shouldn't call NotifyCardUpgraded when not logged in.");
                return;
            }

            Authenticator.TryAuthenticated(() =>
            {
                new LogEventRequest_CardUpgraded()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Set_CardName(cardName)
                .Set_CardLevel(cardLevel)
                .SetDurable(true)
                .Send((response) =>
                {
                    // The response is only checked for failure so it can be logged; nothing else
                    // reacts to an upgrade event.
                    GameSparksControllerBase.Result result = FormulateResult(response);
                    if (!result.Success)
                    {
                        LogErrors(response);
                    }
                });
            });
        }

        public void NotifyCardUnlocked(string cardName, CardFoundSource source)
        {
            if (!Authenticator.IsLoggedIn)
            {
                Debug.LogWarning("Shouldn't call NotifyCardUpgraded when not logged in.");
                return;
            }

            Authenticator.TryAuthenticated(() =>
            {
                new LogEventRequest_CardUnlocked()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Set_CardName(cardName)
                .Set_Source(source)
                .SetDurable(true)
                .Send((response) =>
                {
                    GameSparksControllerBase.Result result = FormulateResult(response);
                    if (!result.Success)
                    {
                        LogErrors(response);
                    }
                });
            });
        }

        /// <summary>
        /// Needs the card in the player's found collection, because its rarity sets the amount
        /// requested and labels the tracking event; the callback fires whether the server call
        /// succeeds or fails.
        /// </summary>
        public void NotifyCardRequested(string cardName, Action callback)
        {
            if (!Authenticator.IsLoggedIn)
            {
                Debug.LogWarning("Shouldn't call NotifyCardRequested when not logged in.");
                return;
            }

            PlayerCard card = RootController.Instance.Player.FoundCardCollection.Find(x => x.Name == cardName);
            // A card not in the collection stops the method before PendingRequestResponse is set,
            // so the flag is not left raised.
            if (null == card)
            {
                Debug.LogErrorFormat("Card '{0}' does not exist in FoundCardCollection.", cardName);
                return;
            }

            PendingRequestResponse = true;

            // The amount is fixed when the method is called, from the rarity's maximum in
            // CardRequestProperties, and not when the request is sent.
            int amountNeeded = GetMaxRequestAmount(card);

            Authenticator.TryAuthenticated(() =>
            {
                new LogEventRequest_CardRequested()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Set_CardName(cardName)
                .Set_AmountNeeded(amountNeeded)
                .SetDurable(true)
                .Send((response) =>
                {
                    GameSparksControllerBase.Result result = FormulateResult(response);
                    PendingRequestResponse = false;

                    if (!result.Success)
                    {
                        LogErrors(response);
                    }

                    // Tracking runs on both success and failure, with the rarity as action and the
                    // card name as label.
                    MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(
                        new EventBuilder(EventIDs.FeedCardRequested)
                            .FormatAction(card.Rarity)
                            .FormatLabel(cardName));

                    if (result.Success)
                    {
                        // Add the card request to the cache so we don't need to request it immediately.
                        CardRequestEntry requestEntry = new CardRequestEntry(response.ScriptData.GetGSData("data"));
                        FriendsFeedCache.Add(requestEntry);
                        RequestCache.Add(requestEntry);
                    }

                    EventTools.Fire(callback);
                });
            });
        }

        /// <summary>
        /// Only the request id goes to the server; cardName is used locally to find the rarity for
        /// tracking after a successful response.
        /// </summary>
        public void NotifyCardDonated(string requestId, string cardName)
        {
            if (!Authenticator.IsLoggedIn)
            {
                Debug.LogWarning("Shouldn't call NotifyCardUpgraded when not logged in.");
                return;
            }

            Authenticator.TryAuthenticated(() =>
            {
                new LogEventRequest_CardDonated()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Set_RequestId(requestId)
                .SetDurable(true)
                .Send((response) =>
                {
                    GameSparksControllerBase.Result result = FormulateResult(response);

                    if (!result.Success)
                    {
                        LogErrors(response);
                    }
                    else
                    {
                        // The card is looked up only after success; if it is missing, the donation
                        // is already recorded on the server and only tracking is skipped.
                        PlayerCard card = RootController.Instance.Player.FoundCardCollection.Find(x => x.Name == cardName);
                        if (null == card)
                        {
                            Debug.LogErrorFormat("Card '{0}' does not exist in FoundCardCollection.", cardName);
                            return;
                        }

                        MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(
                            new EventBuilder(EventIDs.FeedCardDonated)
                                .FormatAction(card.Rarity)
                                .FormatLabel(cardName));
                    }
                });
            });
        }

        /// <summary>
        /// Unlike the other Notify methods, this one does not check IsLoggedIn first, and the
        /// caller's callback always gets the result, success or not.
        /// </summary>
        public void NotifyCardRequestsClaimed(List<string> requestIds, Action<GameSparksControllerBase.Result> callback)
        {
            Authenticator.TryAuthenticated(() =>
            {
                // The ids are sent as a GSData object under a single key rather than as a plain
                // list.
                CardRequestIdsData data = new CardRequestIdsData(requestIds);

                new LogEventRequest_CardRequestsClaimed()
                .SetMaxQueueTimeInSeconds(RequestTimeoutSeconds)
                .Set_RequestIds(data.GSData)
                .SetDurable(true)
                .Send((response) =>
                {
                    GameSparksControllerBase.Result result = FormulateResult(response);

                    if (!result.Success)
                    {
                        LogErrors(response);
                    }

                    EventTools.Fire(callback, result);
                });
            });
        }

        private int GetMaxRequestAmount(PlayerCard card)
        {
            CardRequestProperties requestProps = new CardRequestProperties();
            return requestProps.MaxRequestForRarity(card.Rarity);
        }

        /// <summary>
        /// Collects ids of cached requests ready to be claimed and marks each one Claimed as it
        /// goes, so a second call does not return the same ids again.
        /// </summary>
        public List<string> GetUnclaimedRequests()
        {
            var claimableRequestIds = new List<string>();
            var requestProps = new CardRequestProperties();
            for (int i = 0; i < RequestCache.Count; i++)
            {
                var entry = (CardRequestEntry)RequestCache[i];
                bool hasStatusOpen = entry.Status == CardRequestEntry.RequestStatus.Open;
                // Expiry is measured from the creation time against TimeToLive, in UTC.
                bool hasExpired = DateTime.UtcNow.Subtract(entry.TimeCreatedUtc).TotalSeconds > requestProps.TimeToLive.TotalSeconds;
                bool hasHadDonations = entry.AmountDonated > 0;
                bool hasReachedGoal = entry.AmountDonated >= entry.AmountNeeded;
                // A request qualifies only while Open and with at least one donation, and then
                // only once expired or fully donated; for example needed 4 and donated 4
                // qualifies, while an expired request with 0 donations is never claimable.
                if (hasStatusOpen && hasHadDonations)
                {
                    if (hasExpired || hasReachedGoal)
                    {
                        claimableRequestIds.Add(entry.EntryId);
                        entry.Status = CardRequestEntry.RequestStatus.Claimed;
                    }
                }
            }

            return claimableRequestIds;
        }

        /// <summary>
        /// Check to see if the card at this request allows this player to donate.
        /// </summary>
        public bool CanDonate(CardRequestEntry data)
        {
            PlayerCard card = RootController.Instance.Player.FoundCardCollection.Find(x => x.Name == data.CardName);
            if (null == card)
            {
                return false;
            }

            CardRequestProperties requestProps = new CardRequestProperties();
            int maxDonate = requestProps.MaxDonateForRarity(card.Rarity);
            int amountDonatedByPlayer = data.AmountDonatedByPlayerId(Authenticator.UserId);
            // maxDonate 2 with 1 already donated gives true, and 2 donated gives false.
            bool mayDonateMore = maxDonate > amountDonatedByPlayer;
            bool cardRequestFilled = data.AmountDonated >= data.AmountNeeded;
            // The player must hold at least two copies, so one stays after donating; a Progress of
            // 1 gives 0 > 0, which is false.
            bool playerHaveCardForDonation = card.Progress - 1 > 0;
            bool cardBelongsToMe = data.UserId == Authenticator.UserId;
            bool hasExpired = DateTime.UtcNow.Subtract(data.TimeCreatedUtc).TotalSeconds > requestProps.TimeToLive.TotalSeconds;
            return !cardBelongsToMe && !hasExpired && !cardRequestFilled && mayDonateMore && playerHaveCardForDonation;
        }

        /// <summary>
        /// Writes the enum's numeric value as text, so a source whose value is 3 becomes "3";
        /// CardFoundSourceFromString reads it back.
        /// </summary>
        public static string CardFoundSourceToString(CardFoundSource source)
        {
            return ((int)source).ToString();
        }

        /// <summary>
        /// Text that is not an integer is logged and returns CardFoundSource.Undefined instead of
        /// throwing.
        /// </summary>
        public static CardFoundSource CardFoundSourceFromString(string str)
        {
            int sourceNumber;
            if (false == int.TryParse(str, out sourceNumber))
            {
                Debug.LogErrorFormat("Can't convert '{0}' to a valid CardFoundSource.", str);
                return CardFoundSource.Undefined;
            }

            try
            {
                return (CardFoundSource)sourceNumber;
            } catch (InvalidCastException)
            {
                Debug.LogErrorFormat("Can't convert '{0}' to a valid CardFoundSource.", str);
                return CardFoundSource.Undefined;
            }
        }

        #region Entries

        /// <summary>
        /// Returns null for any unknown type, for malformed JSON (which is logged) and for cards
        /// not in CardProperties, so callers must allow for null entries.
        /// </summary>
        protected override FeedController.Entry CreateEntryFromType(string entryType, GSData scriptData)
        {
            // Trimming lets a type such as " CardRequest " still match the constants below.
            string trimmedType = entryType.Trim();

            try
            {
                switch (trimmedType)
                {
                    case CardUpgradeType:
                        return new CardUpgradeEntry(scriptData);

                    case CardUnlockType:
                        return new CardUnlockEntry(scriptData);

                    case CardRequestType:
                        return new CardRequestEntry(scriptData);

                    // The server name for league entries is "TournamentLeague", which differs from
                    // the class name.
                    case LeagueIncreaseType:
                        return new LeagueIncreaseEntry(scriptData);

                    // Other exceptions, such as the IndexOutOfRangeException thrown by
                    // BossBattleWonEntry, are not caught here and reach this method's caller.
                    case BossBattleWonType:
                        return new BossBattleWonEntry(scriptData);
                }
            }
            catch (GameSparksControllerBase.InvalidJsonException e)
            {
                Debug.LogErrorFormat("InvalidJsonException: {0}\n\n{1}", e.Message, e.StackTrace);
            }
            catch (FeedController.UnsupportedEntryException)
            {
                return null;
            }

            return null;
        }

        public class CardUpgradeEntry : Entry
        {
            /// <summary>
            /// The base constructor runs first and supplies EntryData; a missing name or level
            /// throws InvalidJsonException, and a card unknown to CardProperties throws
            /// UnsupportedEntryException.
            /// </summary>
            public CardUpgradeEntry(GSData scriptData) : base(scriptData)
            {
                string cardName = EntryData.GetString(CardNameJsonKey);
                long? cardLevel = EntryData.GetLong(CardLevelJsonKey);

                bool parsedNeededData = !String.IsNullOrEmpty(cardName) &&
                                        cardLevel.HasValue;
                if (!parsedNeededData)
                {
                    throw new GameSparksControllerBase.InvalidJsonException(scriptData.JSON,
                        string.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));
                }

                CardName = cardName;
                CardLevel = cardLevel.Value;

                CardProperties cardProps = new CardProperties(CardName);
                if (false == cardProps.Exists)
                {
                    throw new FeedController.UnsupportedEntryException();
                }
            }

            public string CardName { get; private set; }
            public long CardLevel { get; private set; }
        }

        public class CardUnlockEntry : Entry
        {
            public CardUnlockEntry(GSData scriptData) : base(scriptData)
            {
                string cardName = EntryData.GetString(CardNameJsonKey);
                string foundIn = EntryData.GetString(FoundInJsonKey);

                bool parsedNeededData = !String.IsNullOrEmpty(cardName) &&
                                        !String.IsNullOrEmpty(foundIn);
                if (!parsedNeededData)
                {
                    throw new GameSparksControllerBase.InvalidJsonException(scriptData.JSON,
                        string.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));
                }

                CardName = cardName;
                // A non-numeric source does not throw here; it becomes Undefined and the
                // localization key is picked for that value.
                CardFoundSource cardFoundSource = CardFoundSourceFromString(foundIn);
                // Stores a localization key for the unlock source, not the source itself.
                FoundInKey = CalrofenLocalizations.GetCardUnlockSourceKey(cardFoundSource);

                CardProperties cardProps = new CardProperties(CardName);
                if (false == cardProps.Exists)
                {
                    throw new FeedController.UnsupportedEntryException();
                }
            }

            public string CardName { get; private set; }
            public string FoundInKey { get; private set; }
        }

        public class LeagueIncreaseEntry : Entry
        {
            public LeagueIncreaseEntry(GSData scriptData) : base(scriptData)
            {
                int? leagueNumber = EntryData.GetInt(LeagueJsonKey);

                bool parsedNeededData = leagueNumber.HasValue;
                if (!parsedNeededData)
                {
                    throw new GameSparksControllerBase.InvalidJsonException(scriptData.JSON,
                        string.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));
                }

                LeagueDisplayNumber = leagueNumber.Value;
            }

            public int LeagueDisplayNumber { get; private set; }
        }

        public class BossBattleWonEntry : Entry
        {
            public BossBattleWonEntry(GSData scriptData) : base(scriptData)
            {
                int? territoryDisplayNumber = EntryData.GetInt(TerritoryJsonKey);

                bool parsedNeededData = territoryDisplayNumber.HasValue;
                if (!parsedNeededData)
                {
                    throw new GameSparksControllerBase.InvalidJsonException(scriptData.JSON,
                        string.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));
                }

                // The server number counts from 1 and the index from 0, so Territory 3 gives index
                // 2.
                this.TerritoryIndex = territoryDisplayNumber.Value - 1;

                CampaignController campaignController = RootController.Instance.CampaignController;
                // The index is checked against the campaign's territory list so the lookup below
                // stays within range.
                if (TerritoryIndex < 0 || TerritoryIndex >= campaignController.Territories.Count)
                {
                    throw new IndexOutOfRangeException(string.Format("Index {0} is out of range of the Territories collection ({1})!", TerritoryIndex, campaignController.Territories.Count));
                }

                TerritoryData territoryData = campaignController.Territories[TerritoryIndex];
                // The card shown is the first-victory reward of the territory's last checkpoint.
                CheckpointData checkpointData = territoryData.Checkpoints[territoryData.Checkpoints.Count - 1];
                this.CardName = checkpointData.Properties.FirstVictoryRewardCard;
            }

            public int TerritoryIndex { get; private set; }

            public string CardName { get; private set; }
        }

        /// <summary>
        /// Holds one card request with its totals and a per-user donation tally;
        /// GetUnclaimedRequests can change Status directly, which is why it is a public field.
        /// </summary>
        public class CardRequestEntry : Entry
        {
            private List<DonatedData> _donatedData;

            public class DonatedData
            {
                public DonatedData(string userId, int amount)
                {
                    UserId = userId;
                    this.amount = amount;
                }

                public string UserId { get; private set; }
                /// <summary>
                /// Public and writable so OnCardDonated can raise a user's count in place.
                /// </summary>
                public int amount;
            }

            public CardRequestEntry(GSData scriptData) : base(scriptData)
            {
                string cardName = EntryData.GetString(CardNameJsonKey);
                long? amountDonated = EntryData.GetLong(AmountDonatedJsonKey);
                long? amountNeeded = EntryData.GetLong(AmountNeededJsonKey);
                List<DonatedData> donatedData = GetDonatedData(EntryData.GetGSDataList(DonatedDataJsonKey));
                string reqStatus = EntryData.GetString(RequestStatusJsonKey);

                bool parsedNeededData = !String.IsNullOrEmpty(cardName) &&
                                        amountDonated.HasValue &&
                                        amountNeeded.HasValue &&
                                        !String.IsNullOrEmpty(reqStatus);
                if (!parsedNeededData)
                {
                    throw new GameSparksControllerBase.InvalidJsonException(scriptData.JSON,
                        string.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));
                }

                CardName = cardName;
                AmountNeeded = amountNeeded.Value;
                AmountDonated = amountDonated.Value;
                _donatedData = donatedData;

                try
                {
                    // Enum.Parse with no ignoreCase flag, so the server text must match "Open" or
                    // "Claimed" exactly; any other value is logged and rethrown as
                    // InvalidJsonException.
                    Status = (RequestStatus)Enum.Parse(typeof(RequestStatus), reqStatus);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    throw new GameSparksControllerBase.InvalidJsonException(scriptData.JSON,
                        string.Format("Encountered invalid value at field {0} when parsing entry of type {1}.",
                            RequestStatusJsonKey, typeof(CardRequestEntry)));
                }

                CardProperties cardProps = new CardProperties(CardName);
                if (false == cardProps.Exists)
                {
                    throw new FeedController.UnsupportedEntryException();
                }
            }

            public string CardName { get; private set; }
            public long AmountDonated { get; private set; }
            public long AmountNeeded { get; private set; }
            public RequestStatus Status;

            public enum RequestStatus
            {
                Open,
                Claimed
            }

            /// <summary>
            /// A missing list gives an empty tally, but a single item without a user id or amount
            /// fails the whole entry.
            /// </summary>
            private List<DonatedData> GetDonatedData(List<GSData> data)
            {
                List<DonatedData> donorList = new List<DonatedData>();

                if (null != data)
                {
                    for (int i = 0, len = data.Count; i < len; i++)
                    {
                        var dataPoint = data[i];
                        string userId = dataPoint.GetString(DonatedDataUserIdJsonKey);
                        int? amount = dataPoint.GetInt(DonatedDataAmountJsonKey);

                        bool parsedNeededData = !String.IsNullOrEmpty(userId) && amount.HasValue;
                        if (!parsedNeededData)
                        {
                            throw new GameSparksControllerBase.InvalidJsonException(dataPoint.JSON, string.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));
                        }

                        DonatedData donated = new DonatedData(userId, amount.Value);

                        donorList.Add(donated);
                    }
                }

                return donorList;
            }

            /// <summary>
            /// Keeps AmountDonated and the per-user tally in step: a user's first donation adds a
            /// record with amount 1, and later ones add 1 to it.
            /// </summary>
            public void OnCardDonated(string userId)
            {
                AmountDonated += 1;
                int dataIndex = _donatedData.FindIndex(x => x.UserId == userId);
                if (dataIndex < 0)
                {
                    _donatedData.Add(new DonatedData(userId, 1));
                }
                else
                {
                    _donatedData[dataIndex].amount += 1;
                }
            }

            /// <summary>
            /// Returns the first matching record's amount, or 0 when the user has not donated.
            /// </summary>
            public int AmountDonatedByPlayerId(string userId)
            {
                for (int i = 0; i < _donatedData.Count; i++)
                {
                    DonatedData data = _donatedData[i];
                    if (data.UserId == userId)
                    {
                        return data.amount;
                    }
                }

                return 0;
            }
        }

        #endregion Entries

        #region Json utilities

        private class CardRequestIdsData
        {
            private const string RequestIdsJsonKey = "RequestIds";

            public CardRequestIdsData(IEnumerable<string> requestIds)
            {
                // The ids are wrapped in a dictionary under "RequestIds" so the whole object can
                // be sent as GSData.
                GSData = new GSData(new Dictionary<string, object>{
                    {RequestIdsJsonKey, requestIds}
                });
            }

            public GSData GSData { get; private set; }
        }

        #endregion Json utilities

        #region Data Keys

        /// <summary>
        /// JSON field names that the entry constructors read from EntryData.
        /// </summary>
        private const string CardNameJsonKey = "CardName";
        private const string CardLevelJsonKey = "CardLevel";
        private const string FoundInJsonKey = "Source";
        private const string LeagueJsonKey = "LeagueDisplayNumber";
        private const string AmountDonatedJsonKey = "AmountDonated";
        private const string AmountNeededJsonKey = "AmountNeeded";
        private const string RequestStatusJsonKey = "RequestStatus";
        private const string DonatedDataJsonKey = "DonatedData";
        private const string DonatedDataUserIdJsonKey = "UserId";
        private const string DonatedDataAmountJsonKey = "Amount";
        private const string TerritoryJsonKey = "Territory";

        #endregion Data Keys

        #region Data Types

        /// <summary>
        /// Entry type names matched by CreateEntryFromType after trimming.
        /// </summary>
        private const string CardRequestType  = "CardRequest";
        private const string CardUpgradeType  = "CardUpgrade";
        private const string CardUnlockType   = "CardUnlock";
        private const string LeagueIncreaseType = "TournamentLeague";
        private const string BossBattleWonType = "BossBattleWon";

        #endregion Data Types
    }

    public static class LogEventRequest_CardUnlocked_ExtensionMethods
    {
        /// <summary>
        /// Wraps the generated string setter so callers can pass the enum; the value is sent as its
        /// numeric text.
        /// </summary>
        public static LogEventRequest_CardUnlocked Set_Source(this LogEventRequest_CardUnlocked request, CardFoundSource source)
        {
            var convertedSource = MELRORENFeedController.CardFoundSourceToString(source);

            if (convertedSource != null)
            {
                request.Set_Source(convertedSource);
            }
            
            return request;
        }
        
    }
}
