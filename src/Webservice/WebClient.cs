using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MELROREN.Controller;
using MELROREN.Properties;
using Services.Web;
using UnityEngine;

namespace MELROREN.Webservice
{
    /// <summary>
    /// Talks to the game's web service for this device's user, known by UserKey: uploads the
    /// player's stats and downloads the user properties, which it keeps in
    /// WebController.LastUserPropsResponse. The service's address is the property webservice.url;
    /// each request answers a frame later, on the main loop.
    /// </summary>
    public class WebClient : MonoBehaviourSingleton<WebClient>
    {
        private const string UserKeyPrefsKey = "WebClient.UserKey";
        private const string UserKeyCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int UserKeyLength = 8;

        private const string PlayerDataPathFormat = "players/{0}/data";
        private const string UserPropsPathFormat = "players/{0}/props";

        /// <summary>
        /// The answer to a request: Success only for an HTTP 200; Response is the body, or what
        /// went wrong.
        /// </summary>
        public class Result
        {
            public Result(bool success, string response)
            {
                Success = success;
                Response = response;
            }

            public bool Success { get; private set; }

            public string Response { get; private set; }
        }

        /// <summary>
        /// This device's user on the web service, made once and kept in PlayerPrefs; players give
        /// it to friends as their friend code.
        /// </summary>
        public string UserKey
        {
            get
            {
                string key = PlayerPrefs.GetString(UserKeyPrefsKey, string.Empty);
                if (key.Length == 0)
                {
                    key = NewUserKey();
                    PlayerPrefs.SetString(UserKeyPrefsKey, key);
                    PlayerPrefs.Save();
                }
                return key;
            }
        }

        /// <summary>
        /// Posts the fields as the user's player data; the service keeps them.
        /// </summary>
        public void SendPlayerData(Dictionary<string, string> data, Action<Result> callback)
        {
            StartCoroutine(Request("POST", string.Format(PlayerDataPathFormat, Uri.EscapeDataString(UserKey)), data, callback));
        }

        /// <summary>
        /// Downloads the user properties. On success they replace
        /// WebController.LastUserPropsResponse and are passed on; on failure the last ones stay
        /// and the props passed are null.
        /// </summary>
        public void DownloadUserProps(Action<Result, Dictionary<string, string>> callback)
        {
            StartCoroutine(Request("GET", string.Format(UserPropsPathFormat, Uri.EscapeDataString(UserKey)), null, result =>
            {
                Dictionary<string, string> props = null;
                if (result.Success)
                {
                    props = Parser.ParsePropertyFileFormat(result.Response);
                    if (RootController.Instance != null)
                    {
                        RootController.Instance.WebController.LastUserPropsResponse = props;
                    }
                }

                if (callback != null)
                {
                    callback(result, props);
                }
            }));
        }

        private IEnumerator Request(string method, string path, Dictionary<string, string> form, Action<Result> callback)
        {
            // Answers never come back within the frame that asked, as with a real connection.
            yield return null;

            Result result;
            string baseUrl = new BaseProperties("webservice").GetProperty<string>("url", null);
            int status;
            string body;
            if (string.IsNullOrEmpty(baseUrl))
            {
                result = new Result(false, "No web service address (webservice.url)");
            }
            else if (!WebServer.Send(method, baseUrl.TrimEnd('/') + "/" + path, form, out status, out body))
            {
                result = new Result(false, "Cannot connect to " + baseUrl);
            }
            else if (status != WebServer.StatusOk)
            {
                result = new Result(false, string.Format("HTTP {0}: {1}", status, body));
            }
            else
            {
                result = new Result(true, body);
            }

            if (callback != null)
            {
                callback(result);
            }
        }

        private static string NewUserKey()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            var key = new StringBuilder(UserKeyLength);
            for (int i = 0; i < UserKeyLength; i++)
            {
                key.Append(UserKeyCharacters[bytes[i] % UserKeyCharacters.Length]);
            }
            return key.ToString();
        }
    }
}
