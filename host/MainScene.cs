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
            // The pager, its one tab view and the background behind the tabs.
            GameObject navigation = new GameObject("Navigation", typeof(RectTransform));
            GameObject campaign = new GameObject("CampaignView", typeof(RectTransform));
            GameObject background = new GameObject("Background");
            campaign.transform.SetParent(navigation.transform);
            background.transform.SetParent(navigation.transform);
            CampaignViewController campaignView = campaign.AddComponent<CampaignViewController>();

            // The tab bar maps all five tabs; only the buttons in its row are pager tabs, here the campaign's.
            GameObject tabBar = new GameObject("TabBar");
            GameObject row = new GameObject("Buttons");
            row.transform.SetParent(tabBar.transform);
            TabBarController tabBarController = tabBar.AddComponent<TabBarController>();
            SetField(tabBarController, "navigationController", navigation.AddComponent<NavigationController>());
            SetField(tabBarController, "buttons", row.AddComponent<HorizontalLayoutGroup>());
            SetField(tabBarController, "campaignButton", TabButton("CampaignButton", row));
            SetField(tabBarController, "storeButton", TabButton("StoreButton", tabBar));
            SetField(tabBarController, "cardsButton", TabButton("CardsButton", tabBar));
            SetField(tabBarController, "aldefenButton", TabButton("SocialButton", tabBar));
            SetField(tabBarController, "pvpButton", TabButton("PvpButton", tabBar));

            NavigationController navigationController = navigation.GetComponent<NavigationController>();
            SetField(navigationController, "tabBar", tabBarController);
            SetField(navigationController, "background", background.AddComponent<Image>());
            SetField(navigationController, "viewControllers", new ViewController[] { campaignView });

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

        /// <summary>A tab button with what the tab bar's lifecycle sets: its two graphics and its badges.</summary>
        public static TabBarButton TabButton(string name, GameObject parent)
        {
            GameObject button = new GameObject(name);
            button.transform.SetParent(parent.transform);
            TabBarButton tab = button.AddComponent<TabBarButton>();
            SetField(tab, "activeGraphics", Child(button, "Active"));
            SetField(tab, "inactiveGraphics", Child(button, "Inactive"));
            GameObject badge = Child(button, "Badge");
            SetField(tab, "badgeRoot", badge);
            SetField(tab, "badgeText", Child(badge, "Count").AddComponent<Text>());
            SetField(tab, "exclamationBadgeRoot", Child(button, "Exclamation"));
            return tab;
        }

    }
}
