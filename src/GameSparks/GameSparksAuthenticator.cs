using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// The player's GameSparks account: registration, login and logout. The account is kept
    /// across starts (the SDK keeps its session token the same way), so a player stays logged in
    /// until logging out or until the server no longer knows the session.
    /// </summary>
    public class GameSparksAuthenticator : GameSparksControllerBase
    {
        private const string UserIdKey = "GameSparksAuthenticator.UserId";
        private const string DisplayNameKey = "GameSparksAuthenticator.DisplayName";

        /// <summary>
        /// Actions waiting for the session; dropped on logout.
        /// </summary>
        private readonly List<Action> _pendingActions = new List<Action>();

        public GameSparksAuthenticator()
        {
            UserId = PlayerPrefs.GetString(UserIdKey, null);
            DisplayName = PlayerPrefs.GetString(DisplayNameKey, null);
            GS.GameSparksAvailable += OnGameSparksAvailable;
        }

        public event Action LoggedInEvent;
        public event Action LoggedOutEvent;
        public event Action RegisteredEvent;

        public bool IsLoggedIn
        {
            get { return !String.IsNullOrEmpty(UserId); }
        }

        public string UserId { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// Runs the action now when connected with a session, or else once the connection comes
        /// up. A player who is not logged in has no session, so the action never runs.
        /// </summary>
        public void TryAuthenticated(Action action)
        {
            if (!IsLoggedIn)
            {
                Debug.LogWarning("[GS] TryAuthenticated while not logged in: the action is dropped.");
                return;
            }

            if (GS.Available && GS.Authenticated)
            {
                action();
            }
            else
            {
                _pendingActions.Add(action);
            }
        }

        /// <summary>
        /// Creates the account and logs in as it: RegisteredEvent, then LoggedInEvent. A taken
        /// user name gives UsernameTaken; without a connection nothing is sent and the result is
        /// NoConnection.
        /// </summary>
        public void Register(string displayName, string userName, string password, Action<Result> callback)
        {
            if (!GS.Available)
            {
                EventTools.Fire(callback, new Result(GSError.NoConnection));
                return;
            }

            new RegistrationRequest()
                .SetDisplayName(displayName)
                .SetUserName(userName)
                .SetPassword(password)
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Send((response) =>
                {
                    Result result = FormulateResult(response);
                    if (result.Success)
                    {
                        EnterAccount(response.UserId, response.DisplayName);
                    }
                    else
                    {
                        LogErrors(response);
                    }

                    EventTools.Fire(callback, result);
                });
        }

        /// <summary>
        /// Logs in to an existing account, which registers it on this install: RegisteredEvent,
        /// then LoggedInEvent. Wrong details give InvalidUserOrPassword; without a connection
        /// nothing is sent and the result is NoConnection.
        /// </summary>
        public void Login(string userName, string password, Action<Result> callback)
        {
            if (!GS.Available)
            {
                EventTools.Fire(callback, new Result(GSError.NoConnection));
                return;
            }

            new AuthenticationRequest()
                .SetUserName(userName)
                .SetPassword(password)
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Send((response) =>
                {
                    Result result = FormulateResult(response);
                    if (result.Success)
                    {
                        EnterAccount(response.UserId, response.DisplayName);
                    }
                    else
                    {
                        LogErrors(response);
                    }

                    EventTools.Fire(callback, result);
                });
        }

        public void Logout()
        {
            if (!IsLoggedIn)
            {
                return;
            }

            GS.Reset();
            SetAccount(null, null);
            _pendingActions.Clear();
            EventTools.Fire(LoggedOutEvent);
        }

        public void Delete()
        {
            GS.GameSparksAvailable -= OnGameSparksAvailable;
        }

        private void OnGameSparksAvailable(bool available)
        {
            if (!available || !IsLoggedIn)
            {
                return;
            }

            if (!GS.Authenticated)
            {
                // The server dropped the session while the game was away.
                Logout();
                return;
            }

            RunPendingActions();
        }

        /// <summary>
        /// Keeps the account that a registration or a log-in entered, reports it to both events
        /// and runs the actions that waited for the session.
        /// </summary>
        private void EnterAccount(string userId, string displayName)
        {
            SetAccount(userId, displayName);
            EventTools.Fire(RegisteredEvent);
            EventTools.Fire(LoggedInEvent);
            RunPendingActions();
        }

        private void RunPendingActions()
        {
            List<Action> actions = new List<Action>(_pendingActions);
            _pendingActions.Clear();
            foreach (Action action in actions)
            {
                action();
            }
        }

        private void SetAccount(string userId, string displayName)
        {
            UserId = userId;
            DisplayName = displayName;
            if (userId == null)
            {
                PlayerPrefs.DeleteKey(UserIdKey);
                PlayerPrefs.DeleteKey(DisplayNameKey);
            }
            else
            {
                PlayerPrefs.SetString(UserIdKey, userId);
                PlayerPrefs.SetString(DisplayNameKey, displayName);
            }
        }
    }
}
