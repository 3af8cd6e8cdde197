// What the Main scene's community view holds for the leaderboards, in place of its scene asset: a tab
// view with a tab for each board (the top players, the players around the player, the player's
// friends; the last two need a logged-in player and otherwise ask to log in), each board a scrolled
// list of rows made from the row prefab, which shows a player's rank, name, score and deck.
using System.Collections.Generic;
using MELROREN;
using MELROREN.UI;
using MELROREN.UI.TabSystem;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    public static class Leaderboards
    {
        /// <summary>The tab view under the community view; a tab's button selects its board, the first board is shown first.</summary>
        public static void Compose(ALDEFENViewController community)
        {
            GameObject root = Child(community.gameObject, "Leaderboards");
            TabView tabView = root.AddComponent<TabView>();
            GameObject tabs = Child(root, "Tabs");
            GameObject row = Row(tabView);
            LeaderboardView[] boards =
            {
                Board<TopLeaderboardView>(root, "Top", false, false, row), Board<LogInLeaderboardView>(root, "AroundMe", true, false, row),
                Board<LogInLeaderboardView>(root, "Friends", false, true, row),
            };
            List<TabButtonView> buttons = new List<TabButtonView>();
            foreach (LeaderboardView board in boards)
            {
                Button button = Alerts.MakeButton(board.name + "Tab", tabs.transform);
                TabButtonView tab = Wire(button.gameObject.AddComponent<TabButtonView>());
                UnityEventTools.AddObjectPersistentListener<TabButtonView>(button.onClick, tabView.OnTabButtonClicked, tab);
                buttons.Add(tab);
            }
            SetField(tabView, "defaultTab", buttons[0]);
            SetField(tabView, "orderedTabButtonViews", buttons);
            SetField(tabView, "orderedTabContentViews", new List<TabContentView>(boards));
            Wire(tabView);
        }

        /// <summary>A board listing its rows in a scroll view; a board for logged-in players has a log-in button in its prompt.</summary>
        private static T Board<T>(GameObject parent, string name, bool aroundMe, bool friendsOnly, GameObject row) where T : LeaderboardView
        {
            T board = Child(parent, name).AddComponent<T>();
            SetField(board, "aroundMe", aroundMe);
            SetField(board, "friendsOnly", friendsOnly);
            SetField(board, "entryPresenterPrefab", row);
            ScrollRect list = Child(board.gameObject, "List").AddComponent<ScrollRect>();
            list.content = (RectTransform)Child(list.gameObject, "Content").transform;
            SetField(board, "scrollRect", list);
            SetField(board, "content", list.content);
            Wire(board);
            LogInLeaderboardView logIn = board as LogInLeaderboardView;
            if (logIn != null)
                Join(Alerts.MakeButton("LogInButton", GetField<GameObject>(logIn, "pleaseLogInText").transform).gameObject, logIn.OnLoginClicked);
            return board;
        }

        /// <summary>The row prefab, with a card for each card of a deck.</summary>
        private static GameObject Row(TabView tabView)
        {
            GameObject row = Prefab<LeaderboardEntryPresenter>(tabView, "LeaderboardEntry");
            UIBareCardPresenter[] deck = new UIBareCardPresenter[Constants.NumCardsPerDeck];
            for (int i = 0; i < deck.Length; ++i)
                deck[i] = Add<UIBareCardPresenter>(row, "DeckCard" + (i + 1));
            SetField(row.GetComponent<LeaderboardEntryPresenter>(), "deckCards", deck);
            return row;
        }
    }
}
