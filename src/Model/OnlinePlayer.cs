/*
 * Describes a battle participant for online matches, the local player or an opponent. It is built
 * only through static factory methods, which fill the privately set properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MELROREN;
using MELROREN.Controller;
using MELROREN.Model;
using GameSparks;
using MELROREN.GameSparks;
using IXBERO.Localization;
using MELROREN.Properties;

namespace MELROREN.Model
{
	public class OnlinePlayer
	{
		public OnlinePlayer()
		{}

		public BattlePlayer BattlePlayer { get; private set; }
		public string Name { get; private set; }
		public int Trophies { get; private set; }
		public int TrophiesDeltaWin { get; private set; }
		public int TrophiesDeltaLose { get; private set; }
		public int Level { get; private set; }
		public BattleRewardProperties RewardProperties { get; private set; }

		public static OnlinePlayer Create(List<PlayerCard> battleDeck, int level, string name, int trophies, int trophiesDeltaWin, int trophiesDeltaLose, BattleRewardProperties rewardProperties)
		{
			// Starting health comes from the player properties table for the given level.
			var playerProperties = new PlayerProperties();
			return new OnlinePlayer
			{
				BattlePlayer = BattlePlayer.CreateFromDeck(battleDeck, playerProperties.GetPlayerHealthAtLevel(level)),
				Name = name,
				Trophies = trophies,
				TrophiesDeltaWin = trophiesDeltaWin,
				TrophiesDeltaLose = trophiesDeltaLose,
				Level = level,
				RewardProperties = rewardProperties
			};
		}

		public static OnlinePlayer CreateFromPlayer(Player player)
		{
			// The display name is used only when logged in and non-empty. Otherwise the localized
			// "you" label is used.
			string name = null;
			GameSparksAuthenticator authenticator = RootController.Instance.GameSparksControllerForever.Authenticator;
			if (authenticator.IsLoggedIn)
			{
				name = authenticator.DisplayName;
			}
			if (string.IsNullOrEmpty(name))
			{
				name = Localization.Key("ALDEFEN_MENU_YOU").Translate();
			}
			
			TournamentController tournamentController = RootController.Instance.GameSparksControllerGame.TournamentController;
			// Callers must handle null, which is returned when no tournament state is available.
			if (tournamentController == null || !tournamentController.StateAvailable)
			{
				Debug.LogError("[OnlinePlayer] Unable to create OnlinePlayer, no (running) tournament data available!");
				return null;
			}
			
			// TrophiesDeltaWin, TrophiesDeltaLose and RewardProperties are not set here, so they
			// stay 0, 0 and null.
			return new OnlinePlayer
			{
				BattlePlayer = BattlePlayer.CreatePlayerBattlePlayer(player),
				Name = name,
				Trophies = (int)tournamentController.CurrentTournament.Trophies,
				Level = player.Level,
			};
		}

		[Obsolete("Only use this for testing, debugging and prototyping")]
		public static OnlinePlayer CreateRandomPlayer()
		{
			Player player = RootController.Instance.Player;
			int trophies = (int)player.Trophies;
			int level = player.Level;
			// Unity's integer Random.Range excludes its maximum. With 5 trophies the result lies
			// in 0..14, and with level 1 it lies in 0..2.
			return new OnlinePlayer
			{
				BattlePlayer = BattlePlayer.CreateRandomOpponent(),
				Name = "Fake opponent",
				Trophies = UnityEngine.Random.Range(Math.Max(0, trophies - 10), trophies + 10),
				Level = UnityEngine.Random.Range(Math.Max(0, level - 2), level + 2),
			};
		}
	}
}
