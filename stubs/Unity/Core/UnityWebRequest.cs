// Stand-in for the Unity engine: UnityWebRequest without a network. A request goes to the server
// in this process that listens at its URL's host (UnityWebRequest.Listen) and is answered on the
// next frame; a request to any other host cannot connect.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A server in this process: answers the request with its HTTP status and text, or false when it
    /// does not answer.
    /// </summary>
    public delegate bool WebServerHandler(string method, Uri uri, string body, out long responseCode, out string text);

    public class UnityWebRequest
    {
        private static readonly Dictionary<string, WebServerHandler> Servers = new Dictionary<string, WebServerHandler>();

        private readonly string _method;

        private readonly string _url;

        private readonly string _body;

        private UnityWebRequest(string method, string url, string body)
        {
            _method = method;
            _url = url;
            _body = body;
        }

        public bool isNetworkError { get; private set; }

        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest("GET", uri, null);
        }

        /// <summary>Posts the fields URL-encoded, as a form.</summary>
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = new StringBuilder();
            foreach (KeyValuePair<string, string> field in formFields)
            {
                body.Append(body.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value));
            }
            return new UnityWebRequest("POST", uri, body.ToString());
        }

        /// <summary>Not in Unity: the server answers from now on the requests to the host named.</summary>
        public static void Listen(string host, WebServerHandler server)
        {
            Servers[host] = server;
        }

        public AsyncOperation SendWebRequest()
        {
            AsyncOperation operation = EngineLoop.CompleteNextFrame();
            operation.completed += done => Answer();
            return operation;
        }

        private void Answer()
        {
            Uri uri;
            WebServerHandler server;
            long code;
            string text;
            if (!Uri.TryCreate(_url, UriKind.Absolute, out uri) || !Servers.TryGetValue(uri.Host, out server)
                || !server(_method, uri, _body, out code, out text))
            {
                isNetworkError = true;
                error = "Cannot connect to " + _url;
                return;
            }
            responseCode = code;
            downloadHandler.text = text;
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
