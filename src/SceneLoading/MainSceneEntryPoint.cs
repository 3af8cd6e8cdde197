/*
 * Prepares the main scene on load. It picks the view to show from end-of-battle data, or opens a
 * reward pack directly, or shows an error alert, then navigates to the view and refreshes the
 * friends feed. While the version controller reports it is due, it offers the leaderboard
 * transition gift whenever a non-pack view is shown. On Start it subscribes to player level
 * changes to queue level-up alerts and replays unconsumed in-app purchases recorded locally. The
 * navigation and player subscriptions are removed in OnDestroy.
 */
using UnityEngine;
using MELROREN.UI;
using MELROREN.IAP;
using MELROREN.Utilities;
using MELROREN.ExtensionMethods;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Properties;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using IXBERO.UI;

namespace MELROREN.SceneLoading
{
    public class MainSceneEntryPoint : SceneEntryPoint
    {
        /// <summary>
        /// Used when the scene data names no target view.
        /// </summary>
        [SerializeField]
        string defaultView = "CampaignView";

        [SerializeField]
        UI.CardPackController cardPackController;

        [SerializeField]
        private FeedView friendsFeed;		

        public override void OnSceneLoaded(ISceneData data)
        {
            var viewName = defaultView;
            // EndOfBattleSceneData may override the target view. If it asks to open the pack at
            // once, the pack opens with that view name and the method returns early, skipping
            // navigation, the view-shown subscription and the feed refresh.
            if (data != null && data is EndOfBattleSceneData)
            {
                var bData = data as EndOfBattleSceneData;

                if (!string.IsNullOrEmpty(bData.TargetView))
                {
                    viewName = bData.TargetView;
                }

                if (bData.ImmediatelyOpenPack)
                {
                    var pack = bData.BattleResult.InstantiatedReward as CardPack;
                    cardPackController.OpenCardPack(pack, viewName);
                    return;					
                }
            }
            else if (data != null && data is ErrorTextSceneData)
            {
                ErrorTextSceneData errorData = data as ErrorTextSceneData;
                AlertController.Instance.Show<GenericAlert>(alert =>
                {
                    alert.ConfigureAsSingleButtonAlert(errorData.ErrorText, Localization.Key("ok"));
                });
            }
            
            NavigationController.Instance.Show(viewName);
            // The gift is only tried here if navigation actually landed on the requested view;
            // later views trigger it through OnViewShown, subscribed below.
            if (NavigationController.Instance.CurrentView.ViewName == viewName)
            {
                HandOutLeaderboardGiftIfPossible();
            }

            NavigationController.Instance.ViewShownEvent += OnViewShown;
            
            friendsFeed.NotifyFeedChanged();
        }

        
        void OnDestroy()
        {
            if (NavigationController.IsAvailable)
            {
                NavigationController.Instance.ViewShownEvent -= OnViewShown;
            }
            RootController.Instance.Player.LevelChangedEvent -= OnPlayerLevelChanged;
        }

        /// <summary>
        /// The level-up alert waits until the alerts already up or waiting have gone.
        /// </summary>
        private void OnPlayerLevelChanged(int oldLevel, int newLevel)
        {
            AlertController.Instance.ShowAfterOthers<LevelupAlert>(alert => alert.Init(oldLevel, newLevel));
        }

        private void OnViewShown(ViewController view)
        {
            HandOutLeaderboardGiftIfPossible();
        }

        private void HandOutLeaderboardGiftIfPossible()
        {
            var currentView = NavigationController.Instance.CurrentView;
            // Skipped while a CardPackView is current. The hidden callback checks
            // ShouldGiveLeaderboardTransitionGift again when the alert is hidden, not when it is
            // shown, before opening the pack and recording the gift.
            if (currentView is CardPackView == false
                && RootController.Instance.VersionUpdateController.ShouldGiveLeaderboardTransitionGift)
            {
                AlertController.Instance.Show<LeaderboardTransitionGiftAlert>(alert =>
                {
                    // -1 as the highest battleground: the pack takes the highest territory unlocked.
                    var pussyPack = new CardPack(new FelineCardPackProperties(), -1);
                    alert.SetData(pussyPack);
                    alert.AddOnHiddenEvent(hiddenAlert =>
                    {
                        if (RootController.Instance.VersionUpdateController.ShouldGiveLeaderboardTransitionGift)
                        {
                            RootController.Instance.CardPackController.OpenPackImmediately(pussyPack);
                            RootController.Instance.VersionUpdateController.SetGaveLeaderboardTransitionGift();
                        }
                    });
                });
            }
        }

        void Start()
        {
            // The level subscription is made here rather than in OnSceneLoaded; OnDestroy removes
            // it.
            CheckPurchaseDatabase();
            RootController.Instance.Player.EnsureDeckSizes();
            RootController.Instance.Player.LevelChangedEvent += OnPlayerLevelChanged;
        }

        void CheckPurchaseDatabase()
        {
            // Without the IAP manager the check is abandoned with an error log, and unconsumed
            // entries remain in the database.
            if (!MonoBehaviourSingleton<IAPManager>.IsAvailable)
            {
                Debug.LogError("The IAPManager is not available. Can't check the purchase database.");
                return;
            }

            var manager = MonoBehaviourSingleton<IAPManager>.Instance;
            manager.GetIAPList(products =>
            {
                // Consumed entries are skipped. An unknown product id is logged and marked
                // consumed so it is not retried. A known one is wrapped as a shop item and passed
                // to PostProcessPurchase with its order id.
                foreach (var entry in IAPPurchaseDatabase.GetAllEntries())
                {
                    if (entry.Consumed)
                        continue;

                    var product = products.Find(x => x.Identifier == entry.ProductId);
                    if (product == null)
                    {
                        Debug.LogErrorFormat("The PurchaseDatabase has an unrecognized product stored: {0}", entry.ProductId);
                        IAPPurchaseDatabase.MarkPurchaseAsConsumed(entry.OrderId);
                        continue;
                    }

                    Debug.LogWarningFormat(
                        "Giving StoreProduct '{0}' after an unconsumed order was found in the IAPPurchaseDatabase: {1}",
                        entry.ProductId,
                        entry.OrderId);
                        
                    var melrorenProduct = new MELRORENStoreProduct(product);
                    var shopItem = UI.Shop.ShopItem.CreateIAPItem(melrorenProduct);
                    RootController.Instance.ShopController.PostProcessPurchase(shopItem, entry.OrderId);
                }
            });
        }
    }
}
