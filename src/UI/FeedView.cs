using System.Collections.Generic;

using IXBERO.AlertSystem;
using IXBERO.Localization;

using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.Properties;

using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// The friends feed: one line of text per entry of the last fetched feed, newest first, each a
	/// copy of entryTemplate. While nobody is logged in the list is empty and loggedOutNotice
	/// shows; a failed fetch keeps the lines already shown. A line of another player's card
	/// request shows the button under its template while the player may donate to it. After each
	/// fetch the player's own requests that are done are claimed, and the copies given.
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

		private static GameSparksControllerForever Forever
		{
			get { return RootController.Instance.GameSparksControllerForever; }
		}

		/// <summary>
		/// Logging in or out shows the feed of the new state, also while the view is not shown.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			Forever.Authenticator.LoggedInEvent += NotifyFeedChanged;
			Forever.Authenticator.LoggedOutEvent += NotifyFeedChanged;
		}

		protected override void OnDestroy()
		{
			Forever.Authenticator.LoggedOutEvent -= NotifyFeedChanged;
			Forever.Authenticator.LoggedInEvent -= NotifyFeedChanged;
			base.OnDestroy();
		}

		/// <summary>
		/// Request button handler: the player picks one of the found cards that may be asked for.
		/// </summary>
		public void OnRequestClicked()
		{
			var requestProperties = new CardRequestProperties();
			List<PlayerCard> cards = RootController.Instance.Player.FoundCardCollection.FindAll(card => requestProperties.MaxRequestForRarity(card.Rarity) > 0);
			AlertController.Instance.Show<CardRequestAlert>(alert =>
			{
				// The alert is made once and kept, so the handler is added only once.
				alert.OnRequestSent -= ShowCachedEntries;
				alert.OnRequestSent += ShowCachedEntries;
				alert.SetData(cards);
			});
		}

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

				if (result.Success)
				{
					ClaimFulfilledRequests();
				}
			});
		}

		/// <summary>
		/// The request just sent is already in the cache.
		/// </summary>
		private void ShowCachedEntries()
		{
			if (this == null) { return; }

			FillEntries(Forever.FeedController.FriendsFeedCache);
		}

		/// <summary>
		/// Gives one copy of the card asked for: the player keeps at least one, and is paid the
		/// reward of the card's rarity in coins.
		/// </summary>
		private void Donate(MELRORENFeedController.CardRequestEntry request)
		{
			Player player = RootController.Instance.Player;
			Forever.FeedController.NotifyCardDonated(request.EntryId, request.CardName);
			request.OnCardDonated(Forever.Authenticator.UserId);
			player.RemoveCard(request.CardName, 1);
			player.AddCoins(new CardRequestProperties().RewardForRarity(new CardProperties(request.CardName).Rarity));
			ShowCachedEntries();
		}

		/// <summary>
		/// Claims the player's requests that are done; once the server has closed them, their
		/// copies join the collection and each is shown in its alert. A failed claim leaves them
		/// open on the server, so the next fetch brings them back.
		/// </summary>
		private static void ClaimFulfilledRequests()
		{
			MELRORENFeedController feed = Forever.FeedController;
			List<string> requestIds = feed.GetUnclaimedRequests();
			if (requestIds.Count == 0) { return; }

			List<FeedController.Entry> requests = feed.RequestCache.FindAll(x => requestIds.Contains(x.EntryId));
			feed.NotifyCardRequestsClaimed(requestIds, result =>
			{
				if (!result.Success) { return; }

				foreach (MELRORENFeedController.CardRequestEntry request in requests)
				{
					RootController.Instance.Player.AddCard(request.CardName, CardFoundSource.Unknown, request.AmountDonated);
					AlertController.Instance.Show<CardRequestFulfilledAlert>(alert => alert.SetData(request));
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

				var request = entry as MELRORENFeedController.CardRequestEntry;
				Button donateButton = line.GetComponentInChildren<Button>(true);
				donateButton.gameObject.SetActive(request != null && Forever.FeedController.CanDonate(request));
				donateButton.onClick.AddListener(() => Donate(request));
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
