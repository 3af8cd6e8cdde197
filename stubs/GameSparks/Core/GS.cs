// Stand-in for the GameSparks SDK: GS, the connection to the game server. The server is the
// in-process stand-in in Server/; its answers come back on the next EngineLoop frame, as a network
// answer would, through a hidden object that plays the part of the SDK's GameSparksUnity component.
using System;
using System.Collections.Generic;
using GameSparks.Server;
using UnityEngine;

namespace GameSparks.Core
{
    public static class GS
    {
        private const string AuthTokenKey = "gamesparks.authtoken";

        private const float ReconnectSeconds = 5.0f;

        private static GSConnection _connection;

        private static bool _initialised;

        private static bool _connected;

        private static float _nextConnectTime;

        private static readonly Queue<Action> NextFrame = new Queue<Action>();

        private static readonly List<Outgoing> DurableQueue = new List<Outgoing>();

        /// <summary>Raised with true when the connection comes up, and with false when it is lost.</summary>
        public static event Action<bool> GameSparksAvailable;

        /// <summary>Connected to the server.</summary>
        public static bool Available
        {
            get { return _connection != null && _connected; }
        }

        /// <summary>
        /// Holds a session token, kept across starts. A token the server no longer knows is
        /// dropped when the connection comes up.
        /// </summary>
        public static bool Authenticated
        {
            get { return !string.IsNullOrEmpty(AuthToken); }
        }

        /// <summary>
        /// Starts connecting; the first attempt is made on the next frame, and later ones every
        /// few seconds while the server cannot be reached. In Unity the GameSparksUnity component
        /// makes this call.
        /// </summary>
        public static void Initialise()
        {
            EnsureConnection();
            _initialised = true;
        }

        /// <summary>Forgets the session token (the player signs out); the connection stays.</summary>
        public static void Reset()
        {
            PlayerPrefs.DeleteKey(AuthTokenKey);
        }

        private static string AuthToken
        {
            get { return PlayerPrefs.GetString(AuthTokenKey, null); }
        }

        internal static void Send(GSRequestData request, bool durable, Action<GSObject> callback)
        {
            EnsureConnection();
            // The body is written now, as it would go on the wire.
            Outgoing outgoing = new Outgoing { Json = request.JSON, Durable = durable, Callback = callback };
            if (Available)
            {
                NextFrame.Enqueue(() => Deliver(outgoing));
            }
            else
            {
                Hold(outgoing);
            }
        }

        /// <summary>Runs what was due this frame; something queued while running waits for the next.</summary>
        internal static void Update()
        {
            if (_initialised && !_connected && Time.unscaledTime >= _nextConnectTime)
            {
                Connect();
            }
            int due = NextFrame.Count;
            // One at a time: if a callback throws, the rest stay queued for the next frame.
            for (int i = 0; i < due && NextFrame.Count > 0; i++)
            {
                NextFrame.Dequeue()();
            }
        }

        private static void Connect()
        {
            string userId;
            if (!GameServer.Connect(AuthToken, out userId))
            {
                _nextConnectTime = Time.unscaledTime + ReconnectSeconds;
                return;
            }
            if (userId == null)
            {
                Reset();
            }
            _connected = true;
            foreach (Outgoing outgoing in DurableQueue)
            {
                Outgoing held = outgoing;
                NextFrame.Enqueue(() => Deliver(held));
            }
            DurableQueue.Clear();
            Action<bool> handler = GameSparksAvailable;
            if (handler != null)
                handler(true);
        }

        private static void Deliver(Outgoing outgoing)
        {
            if (!_connected)
            {
                Hold(outgoing);
                return;
            }
            string answer;
            if (!GameServer.Handle(outgoing.Json, AuthToken, out answer))
            {
                Disconnect();
                Hold(outgoing);
                return;
            }
            GSObject response = new GSObject(GSData.FromJson(answer).BaseData);
            string authToken = response.GetString("authToken");
            if (!string.IsNullOrEmpty(authToken))
            {
                PlayerPrefs.SetString(AuthTokenKey, authToken);
            }
            outgoing.Callback(response);
        }

        /// <summary>A durable request waits for the connection; any other fails with a timeout on the next frame.</summary>
        private static void Hold(Outgoing outgoing)
        {
            if (outgoing.Durable)
            {
                DurableQueue.Add(outgoing);
                return;
            }
            Dictionary<string, object> error = new Dictionary<string, object> { { "error", "timeout" } };
            GSObject response = new GSObject(new Dictionary<string, object> { { "error", error } });
            NextFrame.Enqueue(() => outgoing.Callback(response));
        }

        private static void Disconnect()
        {
            _connected = false;
            _nextConnectTime = Time.unscaledTime + ReconnectSeconds;
            Action<bool> handler = GameSparksAvailable;
            if (handler != null)
                handler(false);
        }

        /// <summary>
        /// Makes the frame-driven object. When the engine has started anew (its objects are gone),
        /// the old start's connection and queued requests go with them.
        /// </summary>
        private static void EnsureConnection()
        {
            if (_connection != null)
                return;
            if (!ReferenceEquals(_connection, null))
            {
                _initialised = false;
                _connected = false;
                _nextConnectTime = 0.0f;
                NextFrame.Clear();
                DurableQueue.Clear();
            }
            GameObject gameObject = new GameObject("GameSparks");
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            _connection = gameObject.AddComponent<GSConnection>();
        }

        private class Outgoing
        {
            public string Json;
            public bool Durable;
            public Action<GSObject> Callback;
        }
    }

    /// <summary>Drives GS from the player loop, as the SDK's GameSparksUnity component does.</summary>
    internal class GSConnection : MonoBehaviour
    {
        private void Update()
        {
            GS.Update();
        }
    }
}
