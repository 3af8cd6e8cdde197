/*
 * Shared base for GameSparks controllers. It holds the request timeout and the Unix epoch that
 * subclasses use, and maps a typed response's error data to a GSError result. It also logs error
 * replies and converts battle decks to and from GSData, keyed by card name with the level as the
 * value.
 */
using System;
using System.Collections.Generic;
using MELROREN.Model;
using GameSparks.Core;

namespace GameSparks {
	public class GameSparksControllerBase {
		public class Result {
			public GSError Error { get; private set; }
			public bool Success { get { return Error == GSError.None; } }
			public Result(GSError error) { Error = error; }
		}

		public class InvalidJsonException : Exception {
			public InvalidJsonException(string json, string message) : base(string.Format("Encountered invalid JSON:{0}\n\nJSON:\n{1}", message, json)) { }
		}

		/// <summary>
		/// Read when subclasses build requests; because it is static, a change applies to every
		/// controller at once.
		/// </summary>
		public static int RequestTimeoutSeconds = 10;

		public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		protected Result FormulateResult(GSTypedResponse response) {
			if(!response.HasErrors) {
				return new Result(GSError.None);
			}
			// The first matching check wins, and keys and values are compared case-sensitively. An
			// error that matches none of the checks, or a FriendCode with any value other than
			// INVALID or IS_SELF, stays Other.
			GSError error = GSError.Other;
			if(response.Errors.ContainsKey("USERNAME") &&
					response.Errors.GetString("USERNAME") == "TAKEN") {
				error = GSError.UsernameTaken;
			}
			else if(response.Errors.ContainsKey("DETAILS") &&
					response.Errors.GetString("DETAILS") == "UNRECOGNISED") {
				error = GSError.InvalidUserOrPassword;
			}
			else if((response.Errors.ContainsKey("leaderboardShortCode") &&
					response.Errors.GetString("leaderboardShortCode") == "NO_ENTRY") ||
					(response.Errors.ContainsKey("LeaderboardShortCode") &&
					response.Errors.GetString("LeaderboardShortCode") == "NO_ENTRY")) {
				error = GSError.NoLeaderboardEntry;
			}
			else if(response.Errors.ContainsKey("FriendCode")) {
				if(response.Errors.GetString("FriendCode") == "INVALID" ||
						response.Errors.GetString("FriendCode") == "IS_SELF") {
					error = GSError.InvalidFriendCode;
				}
			}
			return new Result(error);
		}

		protected void LogErrors(GSTypedResponse response) {
			if(response.HasErrors) {
				UnityEngine.Debug.LogErrorFormat("[GS] Received reponse with error:\n{0}", response.Errors.JSON);
			}
		}

		protected static GSData BattleDeckToGSData(BattleDeck deck) {
			GSData data = new GSData();
			foreach(PlayerCard playerCard in deck) {
				data.BaseData.Add(playerCard.Name, playerCard.Level);
			}
			return data;
		}

		protected static BattleDeck GSDataToBattleDeck(GSData data) {
			List<string> allCardNames = MELROREN.Properties.CardProperties.AllCardNames;
			BattleDeck deck = new BattleDeck();
			// Keys that aren't known card names, and values that can't be read as an int, are
			// skipped instead of failing the whole deck.
			foreach(string key in data.BaseData.Keys) {
				if(allCardNames.Contains(key)) {
					int? level = data.GetInt(key);
					if(level != null) {
						PlayerCard playerCard = new PlayerCard(key);
						playerCard.SetLevel(level.Value);
						deck.Add(playerCard);
					}
				}
			}
			return deck;
		}
	}
}
