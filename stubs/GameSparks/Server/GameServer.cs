// Stand-in for the game server (the GameSparks back end and the game's cloud code), run in-process
// with its state in memory. GS hands it each request as JSON and gets the answer back as JSON.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Server
{
    /// <summary>
    /// Answers requests by their "@class", and log events by their "eventKey". A later feature
    /// adds its events with one more Register call in the static constructor.
    /// </summary>
    public static class GameServer
    {
        private static readonly Dictionary<string, Func<GSData, ServerPlayer, GSData>> RequestHandlers =
            new Dictionary<string, Func<GSData, ServerPlayer, GSData>>();

        private static readonly Dictionary<string, Action<ServerEvent>> EventHandlers =
            new Dictionary<string, Action<ServerEvent>>();

        private static readonly Dictionary<string, ServerPlayer> PlayersByUserName = new Dictionary<string, ServerPlayer>();

        private static readonly Dictionary<string, ServerPlayer> Sessions = new Dictionary<string, ServerPlayer>();

        private static int _lastId;

        static GameServer()
        {
            RequestHandlers[".RegistrationRequest"] = Register;
            RequestHandlers[".AuthenticationRequest"] = Authenticate;
            RequestHandlers[".LogEventRequest"] = LogEvent;
            RequestHandlers[".LogChallengeEventRequest"] = LogEvent;
            LeaderboardRequests.Register(RequestHandlers);
            FeedEvents.Register(EventHandlers);
            TournamentEvents.Register(EventHandlers);
            CloudSaveEvents.Register(EventHandlers);
            CampaignEvents.Register(EventHandlers);
        }

        /// <summary>While false the server cannot be reached: connecting fails and requests are not answered.</summary>
        public static bool Online { get; set; } = true;

        /// <summary>A fresh server: no players, sessions or stored data, and online.</summary>
        public static void Reset()
        {
            PlayersByUserName.Clear();
            Sessions.Clear();
            FeedEvents.Reset();
            TournamentEvents.Reset();
            CloudSaveEvents.Reset();
            CampaignEvents.Reset();
            Online = true;
        }

        /// <summary>A new id, unique on this server, in the 24 hex digits GameSparks uses.</summary>
        internal static string NewId()
        {
            return (++_lastId).ToString("x24");
        }

        /// <summary>False when offline; the user id is that of the session, or null when the token is unknown.</summary>
        internal static bool Connect(string authToken, out string userId)
        {
            userId = null;
            if (!Online)
                return false;
            ServerPlayer player;
            if (authToken != null && Sessions.TryGetValue(authToken, out player))
                userId = player.UserId;
            return true;
        }

        /// <summary>
        /// False when offline (no answer); otherwise the answer, with an "error" object when the request failed.
        /// Without a session only registration, authentication and the top of the whole leaderboard are answered.
        /// </summary>
        internal static bool Handle(string requestJson, string authToken, out string answer)
        {
            answer = null;
            if (!Online)
                return false;
            GSData request = GSData.FromJson(requestJson);
            string type = request.GetString("@class") ?? "";
            GSData response;
            Func<GSData, ServerPlayer, GSData> handler;
            ServerPlayer player = null;
            if (authToken != null)
                Sessions.TryGetValue(authToken, out player);
            if (!RequestHandlers.TryGetValue(type, out handler))
            {
                response = Error("@class", "UNRECOGNISED");
            }
            else if (player == null && type != ".RegistrationRequest" && type != ".AuthenticationRequest"
                && !(type == ".LeaderboardDataRequest" && request.GetBoolean("social") != true))
            {
                response = Error("authentication", "NOTAUTHORIZED");
            }
            else
            {
                response = handler(request, player);
            }
            response.BaseData["@class"] = type.Replace("Request", "Response");
            answer = response.JSON;
            return true;
        }

        internal static GSData Error(string key, string value)
        {
            GSData error = new GSData();
            error.BaseData[key] = value;
            GSData response = new GSData();
            response.BaseData["error"] = error;
            return response;
        }

        private static GSData Register(GSData request, ServerPlayer current)
        {
            string userName = request.GetString("userName");
            string password = request.GetString("password");
            if (string.IsNullOrEmpty(userName))
                return Error("USERNAME", "REQUIRED");
            if (string.IsNullOrEmpty(password))
                return Error("PASSWORD", "REQUIRED");
            if (PlayersByUserName.ContainsKey(userName))
                return Error("USERNAME", "TAKEN");
            ServerPlayer player = new ServerPlayer
            {
                UserId = NewId(),
                UserName = userName,
                Password = password,
                DisplayName = request.GetString("displayName") ?? userName
            };
            PlayersByUserName[userName] = player;
            return StartSession(player, true);
        }

        private static GSData Authenticate(GSData request, ServerPlayer current)
        {
            ServerPlayer player;
            string userName = request.GetString("userName") ?? "";
            if (!PlayersByUserName.TryGetValue(userName, out player) || player.Password != request.GetString("password"))
                return Error("DETAILS", "UNRECOGNISED");
            return StartSession(player, false);
        }

        private static GSData StartSession(ServerPlayer player, bool newPlayer)
        {
            string authToken = Guid.NewGuid().ToString("N");
            Sessions[authToken] = player;
            GSData response = new GSData();
            response.BaseData["authToken"] = authToken;
            response.BaseData["userId"] = player.UserId;
            response.BaseData["displayName"] = player.DisplayName;
            response.BaseData["newPlayer"] = newPlayer;
            return response;
        }

        private static GSData LogEvent(GSData request, ServerPlayer player)
        {
            Action<ServerEvent> handler;
            string eventKey = request.GetString("eventKey") ?? "";
            if (!EventHandlers.TryGetValue(eventKey, out handler))
                return Error("eventKey", "INVALID");
            ServerEvent serverEvent = new ServerEvent(player, request);
            handler(serverEvent);
            GSData response = new GSData();
            if (serverEvent.Error.BaseData.Count > 0)
                response.BaseData["error"] = serverEvent.Error;
            else if (serverEvent.ScriptData.BaseData.Count > 0)
                response.BaseData["scriptData"] = serverEvent.ScriptData;
            return response;
        }
    }

    /// <summary>A registered player.</summary>
    internal class ServerPlayer
    {
        public string UserId;
        public string UserName;
        public string Password;
        public string DisplayName;
    }

    /// <summary>One log event as a handler sees it: who sent it, its attributes, and what goes back.</summary>
    internal class ServerEvent
    {
        public ServerEvent(ServerPlayer player, GSData attributes)
        {
            Player = player;
            Attributes = attributes;
            ScriptData = new GSData();
            Error = new GSData();
        }

        public ServerPlayer Player { get; private set; }

        public GSData Attributes { get; private set; }

        public GSData ScriptData { get; private set; }

        public GSData Error { get; private set; }

        public void Fail(string key, string value)
        {
            Error.BaseData[key] = value;
        }

        /// <summary>Fails with REQUIRED when a string attribute is missing or empty.</summary>
        public string RequireString(string key)
        {
            string value = Attributes.GetString(key);
            if (string.IsNullOrEmpty(value))
                Fail(key, "REQUIRED");
            return value;
        }

        /// <summary>Fails with REQUIRED when a number attribute is missing.</summary>
        public long RequireNumber(string key)
        {
            long? value = Attributes.GetLong(key);
            if (!value.HasValue)
                Fail(key, "REQUIRED");
            return value ?? 0;
        }
    }
}
