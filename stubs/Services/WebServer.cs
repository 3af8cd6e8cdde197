// Stand-in for the game's web service (the HTTP server of per-user data that
// MELROREN.Webservice.WebClient calls): the server runs in-process and listens on "this machine"
// (127.0.0.1 or localhost, any port) for the engine's web requests, its state in memory.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace Services.Web
{
    /// <summary>
    /// Keeps the player data each user posts (merged field by field) and answers each user's
    /// properties as "key=value" lines. Paths: POST "players/{userKey}/data" with the fields as
    /// form, GET "players/{userKey}/props".
    /// </summary>
    public static class WebServer
    {
        private const int StatusOk = 200;

        private const int StatusBadRequest = 400;

        private const int StatusNotFound = 404;

        private static readonly Dictionary<string, Dictionary<string, string>> PlayerDataByUser =
            new Dictionary<string, Dictionary<string, string>>();

        private static readonly Dictionary<string, Dictionary<string, string>> UserPropsByUser =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>While false the server cannot be reached: no request is answered.</summary>
        public static bool Online { get; set; } = true;

        /// <summary>The server answers the engine's web requests to this machine from now on.</summary>
        public static void Listen()
        {
            UnityWebRequest.Listen("127.0.0.1", Answer);
            UnityWebRequest.Listen("localhost", Answer);
        }

        /// <summary>A fresh server: no player data or user properties, and online.</summary>
        public static void Reset()
        {
            PlayerDataByUser.Clear();
            UserPropsByUser.Clear();
            Online = true;
        }

        /// <summary>Sets one property the server answers to the user (as its operators would).</summary>
        public static void SetUserProp(string userKey, string name, string value)
        {
            GetOrCreate(UserPropsByUser, userKey)[name] = value;
        }

        /// <summary>The player data the user has posted so far; empty when nothing was posted.</summary>
        public static Dictionary<string, string> GetPlayerData(string userKey)
        {
            Dictionary<string, string> data;
            return PlayerDataByUser.TryGetValue(userKey, out data)
                ? new Dictionary<string, string>(data)
                : new Dictionary<string, string>();
        }

        /// <summary>Answers one request, a form's fields URL-encoded in its body; false while offline.</summary>
        private static bool Answer(string method, Uri uri, string form, out long status, out string body)
        {
            status = 0;
            body = null;
            if (!Online)
                return false;

            string[] path = uri.AbsolutePath.Trim('/').Split('/');
            if (path.Length != 3 || path[0] != "players" || path[1].Length == 0)
            {
                status = StatusNotFound;
                body = "No such resource: " + uri.AbsolutePath;
                return true;
            }

            string userKey = Uri.UnescapeDataString(path[1]);
            if (method == "POST" && path[2] == "data")
            {
                if (string.IsNullOrEmpty(form))
                {
                    status = StatusBadRequest;
                    body = "No player data";
                    return true;
                }
                Dictionary<string, string> data = GetOrCreate(PlayerDataByUser, userKey);
                foreach (string field in form.Split('&'))
                {
                    string[] pair = field.Split('=');
                    data[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair[1]);
                }
                status = StatusOk;
                body = "OK";
                return true;
            }
            if (method == "GET" && path[2] == "props")
            {
                StringBuilder text = new StringBuilder();
                foreach (KeyValuePair<string, string> prop in GetOrCreate(UserPropsByUser, userKey))
                    text.Append(prop.Key).Append('=').Append(prop.Value).Append('\n');
                status = StatusOk;
                body = text.ToString();
                return true;
            }
            status = StatusNotFound;
            body = "No such resource: " + method + " " + uri.AbsolutePath;
            return true;
        }

        private static Dictionary<string, string> GetOrCreate(Dictionary<string, Dictionary<string, string>> byUser, string userKey)
        {
            Dictionary<string, string> values;
            if (!byUser.TryGetValue(userKey, out values))
            {
                values = new Dictionary<string, string>();
                byUser[userKey] = values;
            }
            return values;
        }
    }
}
