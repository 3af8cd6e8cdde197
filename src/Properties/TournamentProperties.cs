using System.Collections.Generic;
using UnityEngine;

namespace MELROREN.Properties
{
	/// <summary>
	/// Properties file for tournament details.
	/// </summary>
	public class TournamentProperties : BaseProperties
	{
		/// <summary>
		/// Ascending list of ints which defines the boundaries of tournament levels.
		/// </summary>
		private List<int> LevelBounds
		{
			get { return this.GetProperty("levelBounds", new List<int>()); }
		}

		/// <summary>
		/// List of internationalization keys for the tournament type for different levels.
		/// </summary>
		private List<string> LabelKeys
		{
			get { return this.GetProperty("labelKeys", new List<string>()); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TournamentProperties"/> class with the default properties.
		/// </summary>
		public TournamentProperties() : base("tournaments.default") { }

		/// <summary>
		/// Initializes a new instance of the <see cref="TournamentProperties"/> class with the properties
		/// for a specific tournament.
		/// </summary>
		/// <param name="tournamentKey">Key for a specific tournament.</param>
		public TournamentProperties(string tournamentKey) : base("tournaments." + tournamentKey)
		{ }

		/// <summary>
		/// Returns the tournament level for a given deck power.
		/// </summary>
		/// <param name="deckPower">The deck power value.</param>
		/// <returns>The level for <paramref name="deckPower"/> value.</returns>
		public int GetLevelForDeckPower(int deckPower)
		{
			List<int> levelBounds = LevelBounds;
			int levelIndex = levelBounds.BinarySearch(deckPower);

			// Either a perfect match, which counts as an upper bound, or the index of
			// the previous level without a perfect match. Both the same minus 1.
			return levelIndex == -1 ? 0
				: levelIndex < 0 ? ~levelIndex - 1
				: levelIndex;
		}

		/// <summary>
		/// Returns the internationalization key for the tournament label for a given level.
		/// </summary>
		/// <param name="level">The level to get the tournament label for.</param>
		/// <returns>Internationalization key for the tournament label for the given level.</returns>
		public string GetKeyForLevel(int level)
		{
			List<string> labelKeys = LabelKeys;
			// Out-of-range levels fall back to a generic label key instead of throwing, so a short
			// labelKeys list still yields text.
			if (level < 0 || level >= labelKeys.Count)
			{
				Debug.LogWarningFormat("No tournament label defined for level {0}. " +
					"Only levels between 0 and {1} are valid.", level, labelKeys.Count - 1);
				return "tournament_noun";
			}

			return labelKeys[level];
		}

		/// <summary>
		/// Returns the internationalization key for the tournament label for a given deck power.
		/// </summary>
		/// <param name="deckPower">The deck power to get the label for.</param>
		/// <returns>Internationalization key for the tournament label for a given deck power.</returns>
		public string GetKeyForDeckPower(int deckPower)
		{
			return GetKeyForLevel(GetLevelForDeckPower(deckPower));
		}
	}
}
