/*
 * Builds in code the alert root that the game keeps across scene loads, together with every alert
 * prefab it holds. Root makes each prefab through MakeAlertPrefab, Prefab or a builder of its own,
 * and hands them all to MakeController. AddParts then fills in the parts the prefabs still lack,
 * and Buttons joins their controls to handlers. Each object is made inactive and gets its fields
 * before anything activates it, so a component's Awake finds its references already set. The alert
 * prefabs themselves stay inactive, which is why every lookup in AddParts and Buttons passes true
 * to include inactive children.
 */
using System.Collections.Generic;
using IXBERO.AlertSystem;
using MELROREN;
using MELROREN.SceneLoading;
using MELROREN.UI;
using MELROREN.UI.Shop;
using TMPro;
using Tweening;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    /// <summary>
    /// Alert prefabs and the alert root as the game's scenes hold them, built in code.
    /// </summary>
    public static class Alerts
    {
        /// <summary>An alert prefab as the alert scene holds it: inactive, with its canvas and canvas group.</summary>
        public static T MakeAlertPrefab<T>(string name) where T : Alert
        {
            // Created inactive, so the Alert and the components added below do not wake until
            // something activates the object, and by then canvas and canvasGroup are set.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            T alert = go.AddComponent<T>();
            // canvas and canvasGroup are set by field name through Scenes.SetField, each on a
            // component added to the alert's own object.
            Scenes.SetField(alert, "canvas", go.AddComponent<Canvas>());
            Scenes.SetField(alert, "canvasGroup", go.AddComponent<CanvasGroup>());
            return alert;
        }

        /// <summary>
        /// A button whose target graphic is an Image on the same object, so its transitions have
        /// something to tint, with a Label child carrying a Text.
        /// </summary>
        public static Button MakeButton(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent);
            Button button = go.AddComponent<Button>();
            button.targetGraphic = go.AddComponent<Image>();
            new GameObject("Label", typeof(RectTransform), typeof(Text)).transform.SetParent(go.transform);
            return button;
        }

        /// <summary>
        /// The generic alert: a Message text, a Buttons container, a hidden button template and a
        /// Close button, all children of the alert.
        /// </summary>
        public static GenericAlert MakeGenericAlertPrefab()
        {
            GenericAlert alert = MakeAlertPrefab<GenericAlert>("GenericAlert");
            GameObject message = new GameObject("Message", typeof(RectTransform), typeof(Text));
            message.transform.SetParent(alert.transform);
            GameObject buttons = new GameObject("Buttons", typeof(RectTransform));
            buttons.transform.SetParent(alert.transform);
            Button template = MakeButton("ButtonTemplate", alert.transform);
            // The template stays inactive so it never shows as a button of its own; the alert
            // holds it as buttonPrefab, beside buttonContainer.
            template.gameObject.SetActive(false);
            Scenes.SetField(alert, "messageText", message.GetComponent<Text>());
            Scenes.SetField(alert, "buttonContainer", buttons.transform);
            Scenes.SetField(alert, "buttonPrefab", template);
            Scenes.SetField(alert, "closeButton", MakeButton("Close", alert.transform));
            return alert;
        }

        /// <summary>
        /// The game's alert root, kept through scene loads until a restart, with the prefab of each alert
        /// the game shows.
        /// </summary>
        public static AlertController Root()
        {
            // The prefabs appear in the controller's alertPrefabs list in the order given here.
            // The generic, card request, level-up and tournament rewards alerts need builders of
            // their own, CardsPrefab adds trait icons to the alerts that show cards, and the rest
            // are wired from their type alone.
            AlertController root = MakeController(MakeGenericAlertPrefab(), Prefab<ALDEFENLoginAlert>(), Prefab<ALDEFENNewsletterRegisterAlert>(),
                Prefab<BattlePauseAlert>(), Prefab<BusyWaitingAlert>(), Prefab<BuyMoreCoinsAlert>(), CardsPrefab<CardInfoAlert>(), CardRequestAlertPrefab(),
                Prefab<CardRequestFulfilledAlert>(), Prefab<CardsAlert>(), Prefab<CardsInBattlegroundAlert>(), CardsPrefab<CheckpointAlert>(),
                Prefab<JoinTournamentAlert>(), Prefab<LeaderboardTransitionGiftAlert>(), LevelupAlertPrefab(), CardsPrefab<MinimalCardInfoAlert>(),
                Prefab<OpenPackAlert>(), Prefab<PurchaseCardAlert>(), Prefab<RatingRequestAlert>(), Prefab<SettingsAlert>(),
                TournamentRewardsAlertPrefab(), Prefab<TraitExplanationAlert>());
            // Added after MakeController has activated the root, so this component wakes at once
            // on an active object.
            root.gameObject.AddComponent<DontDestroyOnLoad>();
            // AddParts runs before Buttons, and both look the alerts up under the finished root.
            AddParts(root);
            Buttons(root);
            return root;
        }

        /// <summary>Joins each alert's buttons, input fields and event triggers to their handlers, as the alert prefabs hold them.</summary>
        private static void Buttons(AlertController root)
        {
            // A card shown in an alert is a button as a whole.
            foreach (UICardPresenter card in root.GetComponentsInChildren<UICardPresenter>(true))
                Join(card.gameObject, card.OnCardClicked);
            // Root holds each alert type once, so GetComponentInChildren finds that one prefab. A
            // type left out of Root would come back null here and fail on the next line.
            CheckpointAlert checkpoint = root.GetComponentInChildren<CheckpointAlert>(true);
            Join(checkpoint, checkpoint.OnBattleClicked);
            // previousButton and nextButton are stored as Buttons, so their gameObject is passed;
            // the other fields used here are GameObjects already.
            Join(GetField<Button>(checkpoint, "previousButton").gameObject, checkpoint.FirePreviousClickedEvent);
            Join(GetField<Button>(checkpoint, "nextButton").gameObject, checkpoint.FireNextClickedEvent);
            Join(GetField<GameObject>(checkpoint, "bossReward"), checkpoint.OnRewardedCardClicked);
            OpenPackAlert openPack = root.GetComponentInChildren<OpenPackAlert>(true);
            Join(GetField<GameObject>(openPack, "startUnlockingButton"), openPack.OnStartUnlockingClicked);
            Join(GetField<GameObject>(openPack, "speedUpButton"), openPack.OnSpeedUpClicked);
            Join(GetField<GameObject>(openPack, "freeSpeedUpButton"), openPack.OnFreeSpeedUpClicked);
            CardRequestAlert request = root.GetComponentInChildren<CardRequestAlert>(true);
            Join(GetField<Button>(request, "okButton").gameObject, request.OnOkClicked);
            CardInfoAlert cardInfo = root.GetComponentInChildren<CardInfoAlert>(true);
            Join(cardInfo, cardInfo.OnCloseClicked);
            JoinTournamentAlert join = root.GetComponentInChildren<JoinTournamentAlert>(true);
            Join(join, join.OnCloseButtonClicked);
            Join(GetField<GameObject>(join, "enoughCoinsButton"), join.OnActionButtonClicked);
            Join(GetField<GameObject>(join, "insufficientCoinsButton"), join.OnActionButtonClicked);
            ALDEFENLoginAlert login = root.GetComponentInChildren<ALDEFENLoginAlert>(true);
            // The display name field is reached through the transform of its displayNameRoot
            // object.
            JoinField(GetField<GameObject>(login, "displayNameRoot").transform, login.OnDisplayNameChanged);
            JoinField(login, login.OnUserNameChanged);
            JoinField(login, login.OnPasswordChanged);
            Join(login, login.OnLoginClicked);
            Join(login, login.OnRegisterClicked);
            ALDEFENNewsletterRegisterAlert newsletter = root.GetComponentInChildren<ALDEFENNewsletterRegisterAlert>(true);
            JoinField(newsletter, newsletter.OnEmailChanged);
            Join(newsletter, newsletter.OnRegisterClicked);
            BuyMoreCoinsAlert buyCoins = root.GetComponentInChildren<BuyMoreCoinsAlert>(true);
            // The buy button calls OnBuyClicked on the coin shop item held in coinShopItem rather
            // than a handler of the alert, so the purchase goes through that presenter.
            Join(GetField<GameObject>(buyCoins, "buyButton"), GetField<CoinShopItemPresenter>(buyCoins, "coinShopItem").OnBuyClicked);
            Join(GetField<GameObject>(buyCoins, "notEnoughFundsButton"), buyCoins.OnNotEnoughFundsClicked);
            // The close and continue buttons are found by child name, because the alerts hold no
            // field for them, and each one simply hides its alert.
            Join(Child(buyCoins.gameObject, "CloseButton"), buyCoins.Hide);
            LevelupAlert levelup = root.GetComponentInChildren<LevelupAlert>(true);
            Join(Child(levelup.gameObject, "ContinueButton"), levelup.Hide);
            RatingRequestAlert rating = root.GetComponentInChildren<RatingRequestAlert>(true);
            Join(rating, rating.OnRateClicked);
            Join(rating, rating.OnLaterClicked);
            Join(rating, rating.OnNeverClicked);
            TournamentRewardsAlert tournamentRewards = root.GetComponentInChildren<TournamentRewardsAlert>(true);
            Join(tournamentRewards, tournamentRewards.OnContinueClicked);
            LeaderboardTransitionGiftAlert gift = root.GetComponentInChildren<LeaderboardTransitionGiftAlert>(true);
            // The explanation is a TextMeshProUGUI with no Button, so a click reaches it through
            // an EventTrigger entry for PointerClick. AddPersistentListener stores the handler as
            // a persistent listener of the entry's callback, and the entry is then added to a new
            // EventTrigger on the text's object.
            EventTrigger.Entry click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            UnityEventTools.AddPersistentListener(click.callback, gift.OnExplanationClicked);
            GetField<TextMeshProUGUI>(gift, "explanationText").gameObject.AddComponent<EventTrigger>().triggers.Add(click);
            BattlePauseAlert pause = root.GetComponentInChildren<BattlePauseAlert>(true);
            Join(GetField<GameObject>(pause, "restartButton"), pause.OnRestartButtonClick);
            Join(pause, pause.OnGiveUpButtonClick);
            Join(pause, pause.OnCloseButtonClick);
        }

        /// <summary>
        /// What the root's alert prefabs hold beyond what wiring gives them: the boss checkpoint's
        /// first-victory card with its name, each reward amount in its own block, the texts of the
        /// tournament rewards' counters, the colour of the gift alert's forum link and the card
        /// purchase's price colours.
        /// </summary>
        private static void AddParts(AlertController root)
        {
            CheckpointAlert checkpoint = root.GetComponentInChildren<CheckpointAlert>(true);
            GameObject bossReward = GetField<GameObject>(checkpoint, "bossReward");
            Child(bossReward, "CardName").AddComponent<Text>();
            Add<WorldmapCardPresenter>(bossReward, "Card");
            // Each amount text is moved under its own reward block (regularRewardAmount under
            // regularReward, bossRewardAmout under bossReward, bossReplayRewardAmount under
            // bossReplayReward), so it follows that block's active state.
            GetField<Text>(checkpoint, "regularRewardAmount").transform.SetParent(GetField<GameObject>(checkpoint, "regularReward").transform);
            GetField<Text>(checkpoint, "bossRewardAmout").transform.SetParent(bossReward.transform);
            GetField<Text>(checkpoint, "bossReplayRewardAmount").transform.SetParent(GetField<GameObject>(checkpoint, "bossReplayReward").transform);
            // TournamentTab.CounterTexts is run on the object of the rewards alert.
            TournamentTab.CounterTexts(root.GetComponentInChildren<TournamentRewardsAlert>(true).gameObject);
            // Alpha is left at the Color constructor's default of 1.
            SetField(root.GetComponentInChildren<LeaderboardTransitionGiftAlert>(true), "urlLinkColor", new Color(0.3f, 0.6f, 1f));
            PurchaseCardAlert purchase = root.GetComponentInChildren<PurchaseCardAlert>(true);
            // The colours are set on the priceColors object that GetField returns: white for the
            // normal price and red for insufficient funds.
            PriceColors prices = GetField<PriceColors>(purchase, "priceColors");
            prices.normalPriceColor = Color.white;
            prices.insufficientFundsPriceColor = Color.red;
            Transform upgradeRoot = GetField<GameObject>(purchase, "neededForUpgradeRoot").transform;
            // The buy-X button and its cost and amount texts are moved under neededForUpgradeRoot,
            // so they show only while that root is active.
            foreach (string part in new[] { "buyXButton", "buyXButtonCostText", "buyXButtonAmountText" })
                GetField<Component>(purchase, part).transform.SetParent(upgradeRoot);
        }

        /// <summary>The card request alert: its cards are request cards, with the icons of their traits.</summary>
        public static CardRequestAlert CardRequestAlertPrefab()
        {
            CardRequestAlert alert = MakeAlertPrefab<CardRequestAlert>("CardRequestAlert");
            GameObject prefabs = Scenes.Child(alert.gameObject, "Prefabs");
            // Prefabs is inactive, so the card template under it neither shows nor wakes as part
            // of the alert.
            prefabs.SetActive(false);
            RequestCardPresenter card = Scenes.Child(prefabs, "cardPrefab").AddComponent<RequestCardPresenter>();
            // The card's trait icons come from an icon list of its own, built under Prefabs, which
            // holds an icon of every trait.
            Scenes.SetField(card, "icons", BattleScene.TraitIcons(card.gameObject, BattleScene.TraitIconsPrefab(prefabs)));
            // The card is wired before it becomes the alert's cardPrefab, and the alert is wired
            // last, once the card is already in place.
            Scenes.SetField(alert, "cardPrefab", Scenes.Wire(card));
            return (CardRequestAlert)Scenes.Wire(alert);
        }

        /// <summary>An alert prefab with its serialized fields wired as the alert scene holds them.</summary>
        public static T Prefab<T>() where T : Alert
        {
            // The object is named after the type; for example, Prefab<SettingsAlert>() gives an
            // object named SettingsAlert.
            return (T)Scenes.Wire(MakeAlertPrefab<T>(typeof(T).Name));
        }

        /// <summary>The end-of-tournament rewards alert: its coins and its diamonds fly along a track each.</summary>
        public static TournamentRewardsAlert TournamentRewardsAlertPrefab()
        {
            TournamentRewardsAlert alert = MakeAlertPrefab<TournamentRewardsAlert>("TournamentRewardsAlert");
            // Each flying reward gets its own TransformToTargetTweenerTrack child, and both are
            // set before Wire runs on the alert.
            Scenes.SetField(alert, "flyingCoinTweener", Scenes.Add<TransformToTargetTweenerTrack>(alert.gameObject, "FlyingCoinTrack"));
            Scenes.SetField(alert, "flyingDiamondTweener", Scenes.Add<TransformToTargetTweenerTrack>(alert.gameObject, "FlyingDiamondTrack"));
            return (TournamentRewardsAlert)Scenes.Wire(alert);
        }

        /// <summary>An alert showing cards, their trait icons made from the icon lists in the alert's prefabs.</summary>
        public static T CardsPrefab<T>() where T : Alert
        {
            T alert = Prefab<T>();
            CollectionViews.AddTraitIcons(alert.gameObject);
            return alert;
        }

        /// <summary>The level reached and the player's health, which the alert's clip counts up by what the level adds.</summary>
        public static LevelupAlert LevelupAlertPrefab()
        {
            LevelupAlert alert = Prefab<LevelupAlert>();
            // Passing true is needed because the prefab is still inactive at this point.
            NumberChangeAnimator health = alert.GetComponentInChildren<NumberChangeAnimator>(true);
            // Both count fields get a Text to show their numbers.
            health.CountDownField.AddComponent<Text>();
            health.CountUpField.AddComponent<Text>();
            // CountUp sits on the animator's object so its OnEnable can reach the
            // NumberChangeAnimator through GetComponent.
            health.gameObject.AddComponent<CountUp>();
            return alert;
        }

        /// <summary>The alert root of the scene: its fields are set before it wakes, as when a scene loads.</summary>
        public static AlertController MakeController(params Alert[] prefabs)
        {
            GameObject go = new GameObject("Alerts", typeof(RectTransform));
            // Inactive, so AlertController's Awake waits until alertPrefabs, overlay and
            // alertCamera are set; the activation at the end wakes it with all three in place.
            go.SetActive(false);
            AlertController controller = go.AddComponent<AlertController>();
            Button overlay = MakeButton("Overlay", go.transform);
            GameObject prefabHolder = Scenes.Child(go, "Prefabs");
            // The holder is inactive, so the prefabs parented under it stay out of view and
            // inactive in the hierarchy.
            prefabHolder.SetActive(false);
            foreach (Alert prefab in prefabs)
                prefab.transform.SetParent(prefabHolder.transform);
            // A new list copied from the params array, in argument order.
            Scenes.SetField(controller, "alertPrefabs", new List<Alert>(prefabs));
            Scenes.SetField(controller, "overlay", overlay.gameObject);
            Scenes.SetField(controller, "alertCamera", Scenes.Child(go, "AlertCamera").AddComponent<Camera>());
            go.SetActive(true);
            return controller;
        }

        /// <summary>The level-up alert's clip: shown, it counts the health up over a second.</summary>
        private class CountUp : MonoBehaviour
        {
            /// <summary>
            /// Runs each time the alert is activated, so every showing starts a fresh count.
            /// </summary>
            private void OnEnable()
            {
                StartCoroutine(GetComponent<NumberChangeAnimator>().Animate(1.0f));
            }
        }
    }
}
