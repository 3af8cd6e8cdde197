// Stand-in for the game's web service (the HTTP server of per-user data that
// MELROREN.Webservice.WebClient calls) and for the network path to it: the server runs in-process
// as "this machine" (127.0.0.1 or localhost), its state in memory. A request to any other host
// finds no server.
using System;
using System.Collections.Generic;
using System.Text;

namespace Services.Web
{
    /// <summary>
    /// Keeps the player data each user posts (merged field by field) and answers each user's
    /// properties as "key=value" lines. Paths: POST "players/{userKey}/data" with the fields as
    /// form, GET "players/{userKey}/props".
    /// </summary>
    public static class WebServer
    {
        public const int StatusOk = 200;

        public const int StatusBadRequest = 400;

        public const int StatusNotFound = 404;

        private static readonly Dictionary<string, Dictionary<string, string>> PlayerDataByUser =
            new Dictionary<string, Dictionary<string, string>>();

        private static readonly Dictionary<string, Dictionary<string, string>> UserPropsByUser =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>While false the server cannot be reached: no request is answered.</summary>
        public static bool Online { get; set; } = true;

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

        /// <summary>
        /// Sends one request. False when no server answers (offline, or the host is not this
        /// machine); otherwise the HTTP status and body of the answer.
        /// </summary>
        public static bool Send(string method, string url, Dictionary<string, string> form, out int status, out string body)
        {
            status = 0;
            body = null;
            Uri uri;
            if (!Online || !Uri.TryCreate(url, UriKind.Absolute, out uri) || !IsThisMachine(uri))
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
                if (form == null || form.Count == 0)
                {
                    status = StatusBadRequest;
                    body = "No player data";
                    return true;
                }
                Dictionary<string, string> data = GetOrCreate(PlayerDataByUser, userKey);
                foreach (KeyValuePair<string, string> field in form)
                    data[field.Key] = field.Value;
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

        private static bool IsThisMachine(Uri uri)
        {
            return uri.Scheme == "http" && (uri.Host == "127.0.0.1" || uri.Host == "localhost");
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
