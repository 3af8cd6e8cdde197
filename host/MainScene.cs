// What the Main scene holds, in place of its scene asset: the navigation with its tab views, the
// tab bar, the friends feed and the scene's entry point.
using MELROREN;
using MELROREN.SceneLoading;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    public static class MainScene
    {
        public static void Compose()
        {
            // The pager with its views and the background behind the tabs.
            GameObject navigation = new GameObject("Navigation", typeof(RectTransform));
            NavigationController navigationController = navigation.AddComponent<NavigationController>();
            ViewController[] views =
            {
                Add<CampaignViewController>(navigation, "CampaignView"), Add<ShopViewController>(navigation, "ShopView"),
                Add<CardPackView>(navigation, "CardPackView"), Add<PvpViewController>(navigation, "PvpView"),
                Add<ALDEFENViewController>(navigation, "SocialView"),
                CollectionViews.CardCollectionView(navigation), CollectionViews.CardInfoView(navigation), CollectionViews.CardCompareView(navigation),
            };
            CollectionViews.AddTraitIcons(navigation);

            // The campaign's four card-pack slots.
            CardPackController cardPacks = ((CampaignViewController)views[0]).CardPackController;
            SetField(cardPacks, "slots", new[]
            {
                Add<CardPackSlotPresenter>(cardPacks.gameObject, "Slot1"), Add<CardPackSlotPresenter>(cardPacks.gameObject, "Slot2"),
                Add<CardPackSlotPresenter>(cardPacks.gameObject, "Slot3"), Add<CardPackSlotPresenter>(cardPacks.gameObject, "Slot4"),
            });

            // The tab bar maps all five tabs; the buttons in its row are the pager's tabs, in their order.
            GameObject tabBar = new GameObject("TabBar");
            tabBar.AddComponent<Animator>();
            GameObject row = Child(tabBar, "Buttons");
            TabBarController tabBarController = tabBar.AddComponent<TabBarController>();
            SetField(tabBarController, "navigationController", navigationController);
            SetField(tabBarController, "buttons", row.AddComponent<HorizontalLayoutGroup>());
            SetField(tabBarController, "storeButton", Add<TabBarButton>(row, "StoreButton"));
            SetField(tabBarController, "cardsButton", Add<TabBarButton>(row, "CardsButton"));
            SetField(tabBarController, "campaignButton", Add<TabBarButton>(row, "CampaignButton"));
            SetField(tabBarController, "pvpButton", Add<TabBarButton>(row, "PvpButton"));
            SetField(tabBarController, "aldefenButton", Add<TabBarButton>(row, "SocialButton"));
            Wire(tabBarController);

            SetField(navigationController, "tabBar", tabBarController);
            SetField(navigationController, "viewControllers", views);
            Wire(navigationController);

            // The friends feed: a list holding its line template, and the notice for a player not logged in.
            GameObject feed = new GameObject("FeedView");
            GameObject entries = new GameObject("Entries");
            GameObject template = new GameObject("EntryTemplate");
            GameObject loggedOut = new GameObject("LoggedOutNotice");
            entries.transform.SetParent(feed.transform);
            template.transform.SetParent(entries.transform);
            loggedOut.transform.SetParent(feed.transform);
            FeedView feedView = feed.AddComponent<FeedView>();
            SetField(feedView, "entryList", entries.transform);
            SetField(feedView, "entryTemplate", template.AddComponent<Text>());
            SetField(feedView, "loggedOutNotice", loggedOut);

            MainSceneEntryPoint entryPoint = new GameObject("MainSceneEntryPoint").AddComponent<MainSceneEntryPoint>();
            SetField(entryPoint, "defaultView", "CampaignView");
            SetField(entryPoint, "friendsFeed", feedView);
        }
    }
}
