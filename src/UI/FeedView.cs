using IXBERO.Localization;

using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Properties;

using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// The friends feed: one line of text per entry of the last fetched feed, newest first, each a
	/// copy of entryTemplate. While nobody is logged in the list is empty and loggedOutNotice
	/// shows; a failed fetch keeps the lines already shown.
	/// </summary>
	public class FeedView : ViewController
	{
		[SerializeField]
		private Transform entryList;

		[SerializeField]
		private Text entryTemplate;

		[SerializeField]
		private GameObject loggedOutNotice;

		public override string ViewName { get { return "FeedView"; } }

		/// <summary>
		/// Fetches the feed again and shows it when the answer comes.
		/// </summary>
		public void NotifyFeedChanged()
		{
			GameSparksControllerForever forever = RootController.Instance.GameSparksControllerForever;
			forever.FeedController.FetchFeed(result =>
			{
				// The answer may come after the scene was left.
				if (this == null) { return; }

				bool loggedIn = forever.Authenticator.IsLoggedIn;
				if (loggedOutNotice != null) { loggedOutNotice.SetActive(!loggedIn); }

				if (result.Success || !loggedIn)
				{
					FillEntries(loggedIn ? forever.FeedController.FriendsFeedCache : null);
				}
			});
		}

		private void FillEntries(System.Collections.Generic.List<FeedController.Entry> entries)
		{
			for (int i = entryList.childCount - 1; i >= 0; i -= 1)
			{
				Transform child = entryList.GetChild(i);
				if (child != entryTemplate.transform) { Destroy(child.gameObject); }
			}

			entryTemplate.gameObject.SetActive(false);
			if (entries == null) { return; }

			foreach (FeedController.Entry entry in entries)
			{
				Text line = Instantiate(entryTemplate, entryList);
				line.gameObject.SetActive(true);
				line.SetOriginalText(Describe(entry));
			}
		}

		private static Localization.RawString Describe(FeedController.Entry entry)
		{
			var upgrade = entry as MELRORENFeedController.CardUpgradeEntry;
			if (upgrade != null)
			{
				return Localization.Format(Localization.Key("feed.card_upgraded"), CardName(upgrade.CardName), Localization.Integer(upgrade.CardLevel));
			}

			var unlock = entry as MELRORENFeedController.CardUnlockEntry;
			if (unlock != null)
			{
				return Localization.Format(Localization.Key("feed.card_unlocked"), CardName(unlock.CardName), Localization.Key(unlock.FoundInKey));
			}

			var request = entry as MELRORENFeedController.CardRequestEntry;
			if (request != null)
			{
				return Localization.Format(Localization.Key("feed.card_requested"), CardName(request.CardName),
					Localization.Integer(request.AmountDonated), Localization.Integer(request.AmountNeeded));
			}

			var league = entry as MELRORENFeedController.LeagueIncreaseEntry;
			if (league != null)
			{
				return Localization.Format(Localization.Key("feed.league_reached"), Localization.Integer(league.LeagueDisplayNumber));
			}

			var boss = entry as MELRORENFeedController.BossBattleWonEntry;
			if (boss != null)
			{
				return Localization.Format(Localization.Key("feed.boss_battle_won"),
					CalrofenLocalizations.GetBattlegroundName(boss.TerritoryIndex + 1), CardName(boss.CardName));
			}

			return Localization.Literal(string.Empty);
		}

		private static Localization.RawString CardName(string name)
		{
			return CalrofenLocalizations.GetCardName(new CardProperties(name));
		}
	}
}
