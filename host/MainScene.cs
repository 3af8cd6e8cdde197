// What the Main scene holds, in place of its scene asset: the navigation with its tab views, the
// tab bar, the friends feed, the scene's entry point, the starting states of the tabs and pack
// slots, and the leaderboards of the community view (Leaderboards).
using MELROREN;
using MELROREN.Battle;
using MELROREN.SceneLoading;
using MELROREN.Swiping;
using MELROREN.UI;
using UnityEditor.Events;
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
                CardPackView(navigation), Add<PvpViewController>(navigation, "PvpView"),
                Add<ALDEFENViewController>(navigation, "SocialView"),
                CollectionViews.CardCollectionView(navigation), CollectionViews.CardInfoView(navigation), CollectionViews.CardCompareView(navigation),
            };
            CollectionViews.AddTraitIcons(navigation);
            Buttons((CampaignViewController)views[0], (PvpViewController)views[3], (ALDEFENViewController)views[4]);

            TournamentTab.Compose((PvpViewController)views[3]);

            // The campaign's four card-pack slots, each a button.
            CardPackController cardPacks = ((CampaignViewController)views[0]).CardPackController;
            SetField(cardPacks, "slots", new[]
            {
                Add<CardPackSlotPresenter>(cardPacks.gameObject, "Slot1"), Add<CardPackSlotPresenter>(cardPacks.gameObject, "Slot2"),
                Add<CardPackSlotPresenter>(cardPacks.gameObject, "Slot3"), Add<CardPackSlotPresenter>(cardPacks.gameObject, "Slot4"),
            });
            foreach (CardPackSlotPresenter slot in GetField<CardPackSlotPresenter[]>(cardPacks, "slots"))
                Join(slot.gameObject, slot.OnSlotClicked);

            ShopView.Compose((ShopViewController)views[1]);

            // The tab bar maps all five tabs; the buttons in its row are the pager's tabs, in their order.
            GameObject tabBar = new GameObject("TabBar");
            tabBar.AddComponent<Animator>();
            GameObject row = Child(tabBar, "Buttons");
            TabBarController tabBarController = tabBar.AddComponent<TabBarController>();
            SetField(tabBarController, "navigationController", navigationController);
            SetField(tabBarController, "buttons", row.AddComponent<HorizontalLayoutGroup>());
            SetField(tabBarController, "storeButton", Tab(row, "StoreButton", tabBarController));
            SetField(tabBarController, "cardsButton", Tab(row, "CardsButton", tabBarController));
            SetField(tabBarController, "campaignButton", Tab(row, "CampaignButton", tabBarController));
            SetField(tabBarController, "pvpButton", Tab(row, "PvpButton", tabBarController));
            SetField(tabBarController, "aldefenButton", Tab(row, "SocialButton", tabBarController));
            Wire(tabBarController);

            SetField(navigationController, "tabBar", tabBarController);
            SetField(navigationController, "viewControllers", views);
            Wire(navigationController);
            Swipes(navigation);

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
            // A line's donate button, and the button that asks for cards.
            Alerts.MakeButton("Donate", template.transform);
            Join(Alerts.MakeButton("Request", feed.transform).gameObject, feedView.OnRequestClicked);

            MainSceneEntryPoint entryPoint = new GameObject("MainSceneEntryPoint").AddComponent<MainSceneEntryPoint>();
            SetField(entryPoint, "defaultView", "CampaignView");
            SetField(entryPoint, "friendsFeed", feedView);
            SetField(entryPoint, "cardPackController", cardPacks);

            StartingStates(tabBarController, cardPacks);
            Colours(navigation);
            Leaderboards.Compose((ALDEFENViewController)views[4]);
        }

        /// <summary>
        /// The states the code switches on start inactive: a tab's lit graphics and badges until the
        /// tab bar shows them, a pack slot's state objects until the slot shows one.
        /// </summary>
        private static void StartingStates(TabBarController tabBar, CardPackController cardPacks)
        {
            foreach (TabBarButton tab in tabBar.GetComponentsInChildren<TabBarButton>(true))
                StartInactive(tab, "activeGraphics", "badgeRoot", "exclamationBadgeRoot", "specialExclamationBadgeRoot");
            foreach (CardPackSlotPresenter slot in cardPacks.GetComponentsInChildren<CardPackSlotPresenter>(true))
                StartInactive(slot, "EmptyActivator", "FilledActivator", "UnlockingActivator", "UnlockImmediatelyActivator", "ReadyToOpenActivator",
                    "OutroAnimationActivator");
        }

        /// <summary>The buttons of the campaign, tournament and community views, each joined to its handler.</summary>
        private static void Buttons(CampaignViewController campaign, PvpViewController pvp, ALDEFENViewController community)
        {
            Join(campaign, campaign.OnBattleClicked);
            Join(campaign, campaign.OnSettingsButtonClicked);
            Join(campaign, campaign.OnClaimFreeTimedPack);
            Join(campaign, campaign.OnClaimFreeVictoryPack);
            Join(GetField<GameObject>(pvp, "loginButton"), pvp.OnLoginClicked);
            Join(GetField<GameObject>(pvp, "enterButton"), pvp.OnEnterClicked);
            Join(GetField<GameObject>(pvp, "battleButton"), pvp.OnBattleClicked);
            Join(Child(GetField<GameObject>(pvp, "disabledRoot"), "RetryButton"), pvp.OnRetryButtonClicked);
            Join(community, community.OpenGameFacebook);
            Join(community, community.OpenGameInstagram);
            Join(community, community.OpenGameTwitter);
            Join(community, community.OpenGameYoutube);
            Join(community, community.OpenNewsletterSubscription);
            Join(community, community.OpenObneVexFacebook);
            Join(community, community.OpenObneVexForum);
            Join(community, community.OpenObneVexWebsite);
        }

        /// <summary>A drag across the tab views moves between them: the swipe trigger hands its drags to the swipe handler.</summary>
        private static void Swipes(GameObject navigation)
        {
            SwipeTrigger trigger = Wire(navigation.AddComponent<SwipeTrigger>());
            ViewSwipeHandler handler = navigation.AddComponent<ViewSwipeHandler>();
            UnityEventTools.AddPersistentListener(GetField<SwipeTrigger.SwipeTriggerEvent>(trigger, "swipeTriggerEvent"), handler.OnSwipe);
            UnityEventTools.AddPersistentListener(GetField<SwipeTrigger.BeginDragTriggerEvent>(trigger, "beginDragTriggerEvent"), handler.OnBeginDrag);
            UnityEventTools.AddPersistentListener(GetField<SwipeTrigger.DragTriggerEvent>(trigger, "dragTriggerEvent"), handler.OnDrag);
            UnityEventTools.AddPersistentListener(GetField<SwipeTrigger.EndDragTriggerEvent>(trigger, "endDragTriggerEvent"), handler.OnEndDrag);
        }

        /// <summary>A tab button whose tap the tab bar handles.</summary>
        private static TabBarButton Tab(GameObject parent, string name, TabBarController tabBar)
        {
            TabBarButton tab = Add<TabBarButton>(parent, name);
            UnityEventTools.AddObjectPersistentListener<TabBarButton>(tab.GetComponentInChildren<Button>().onClick, tabBar.OnButtonClicked, tab);
            return tab;
        }

        /// <summary>The view that opens card packs, with the prefabs of its cards and summary tiles.</summary>
        public static CardPackView CardPackView(GameObject parent)
        {
            CardPackView view = Add<CardPackView>(parent, "CardPackView");
            GameObject card = Prefab<PackCardPresenter>(view, "PackCard");
            SetField(card.GetComponentInChildren<TraitIconController>(true), "traitIconsPrefab", BattleScene.TraitIconsPrefab(card.transform.parent.gameObject));
            SetField(view, "cardPrefab", card);
            SetField(view, "cardPackCardPrefab", Prefab<Generic3DCardPresenter>(view, "PackCardInPack"));
            // A blank background for each of the data's two territories.
            SpriteArray backgrounds = ScriptableObject.CreateInstance<SpriteArray>();
            backgrounds.sprites = new[] { Resources.Load<Sprite>("Territory1"), Resources.Load<Sprite>("Territory2") };
            SetField(view, "territoryBackgrounds", backgrounds);
            PackSummaryPresenter summary = view.GetComponentInChildren<PackSummaryPresenter>(true);
            SetField(summary, "cardSummaryCardPrefab", Prefab<PackCardSummaryPresenter>(summary, "SummaryCard"));
            Join(view, view.OnPackClicked);
            Join(GetField<Button>(summary, "continueButton").gameObject, view.OnContinueClicked);
            return view;
        }
    }
}
