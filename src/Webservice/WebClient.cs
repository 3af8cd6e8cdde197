using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MELROREN.Controller;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.Networking;

namespace MELROREN.Webservice
{
    /// <summary>
    /// Talks to the game's web service for this device's user, known by UserKey: uploads the
    /// player's stats and downloads the user properties, which it keeps in
    /// WebController.LastUserPropsResponse. The service's address is the property webservice.url.
    /// </summary>
    public class WebClient : MonoBehaviourSingleton<WebClient>
    {
        private const string UserKeyPrefsKey = "WebClient.UserKey";
        private const string UserKeyCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int UserKeyLength = 8;

        private const string PlayerDataPathFormat = "players/{0}/data";
        private const string UserPropsPathFormat = "players/{0}/props";

        /// <summary>
        /// The answer to a request: Success unless it found no server or an HTTP error; Response is
        /// the body, or what went wrong.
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
            StartCoroutine(Request(string.Format(PlayerDataPathFormat, Uri.EscapeDataString(UserKey)), data, callback));
        }

        /// <summary>
        /// Downloads the user properties. On success they replace
        /// WebController.LastUserPropsResponse and are passed on; on failure the last ones stay
        /// and the props passed are null.
        /// </summary>
        public void DownloadUserProps(Action<Result, Dictionary<string, string>> callback)
        {
            StartCoroutine(Request(string.Format(UserPropsPathFormat, Uri.EscapeDataString(UserKey)), null, result =>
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

        /// <summary>Posts the form to the path, or gets the path when there is no form.</summary>
        private IEnumerator Request(string path, Dictionary<string, string> form, Action<Result> callback)
        {
            string url = new BaseProperties("webservice").GetProperty<string>("url", string.Empty).TrimEnd('/') + "/" + path;
            UnityWebRequest request = form == null ? UnityWebRequest.Get(url) : UnityWebRequest.Post(url, form);
            yield return request.SendWebRequest();

            Result result;
            if (request.isNetworkError)
            {
                result = new Result(false, request.error);
            }
            else if (request.isHttpError)
            {
                result = new Result(false, string.Format("HTTP {0}: {1}", request.responseCode, request.downloadHandler.text));
            }
            else
            {
                result = new Result(true, request.downloadHandler.text);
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
