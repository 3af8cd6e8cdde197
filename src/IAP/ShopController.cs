/*
 * Runs the in-game shop. It offers diamond bundles fetched from the store, card packs and coin
 * bundles paid in diamonds, and a rotating set of cards paid in coins, and it carries each
 * purchase through confirmation alerts to its reward. Init asks for the store list, retrying with
 * a growing delay while the answer is empty, and builds the other items from properties straight
 * away. TryPurchaseShopItem sets a busy flag that the purchase flows clear when their last alert
 * hides or their reward is granted, so only one purchase runs at a time. The card offer lives in a
 * nested state that is saved through Serialize and redrawn by FillCardItems when its expiry passes
 * or the legendary-day status changes.
 */
using System.Collections.Generic;
using IXBERO.Core.Utilities;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.StorageHelpers;
using MELROREN.Track;
using MELROREN.UI;
using MELROREN.UI.Shop;
using MELROREN.Utilities;
using IXBERO.AlertSystem;
using IXBERO.Localization;

namespace MELROREN.IAP
{
    public class ShopController : IController
    {
        private const string CardPackKeyPrefix = "cardPack_";
        private const string _diamondsIdentifier = "diamonds";
        /// <summary>
        /// Key under which the card offer state is saved in the controller's storage dictionary.
        /// </summary>
        private const string CardShopStateKey = "CardShopState";

        /// <summary>
        /// Seconds to wait before asking again for the store list after an empty answer. It grows
        /// by half on each empty answer up to 60 and goes back to 1 on a full one.
        /// </summary>
        private float _retryDelay = 1f;
        /// <summary>
        /// Set by Delete so that store-list answers arriving later, including those from scheduled
        /// retries, are ignored and schedule nothing more.
        /// </summary>
        private bool _destroyed;
        /// <summary>
        /// True from the start of a purchase flow until FinishBuyingItem runs; TryPurchaseShopItem
        /// ignores calls while it is set.
        /// </summary>
        private bool _isBuyingItem;

        private List<IAPShopItem> _diamondItems = new List<IAPShopItem>();
        private List<CardPackShopItem> _cardPackItems = new List<CardPackShopItem>();
        private List<CoinShopItem> _coinItems = new List<CoinShopItem>();
        private List<CardShopItem> _cardItems = new List<CardShopItem>();

        /// <summary>
        /// Replaced by the saved state in the constructor; it holds the current card offer and its
        /// expiry.
        /// </summary>
        private CardShopState _cardShopState = new CardShopState();

        private CardShopProperties _cardShopProperties;

        /// <summary>
        /// Saved card offer: which cards are on sale, how often each has been bought in this
        /// period, when the offer expires, and whether it was drawn as a legendary-day offer.
        /// </summary>
        private class CardShopState : IDictionaryStored
        {
            private const string StateValidUntilKey = "StateValidUntil";
            private const string CardsTimesBoughtKey = "CardsTimesBought";
            private const string LegendarySeenByPlayerKey = "LegendarySeenByPlayer";
            private const string IsLegendaryDayKey = "IsLegendaryDay";

            private System.DateTime _stateValidUntil = new System.DateTime(0, System.DateTimeKind.Utc);
            /// <summary>
            /// Keys are the cards currently on offer and values count the copies bought since the
            /// offer was drawn. FillCardItems treats the keys as the offer itself.
            /// </summary>
            private Dictionary<string, int> _cardsForSale = new Dictionary<string, int>();
            public bool LegendarySeenByPlayer { get; set; }

            public bool IsLegendaryDay { get; set; }

            public System.DateTime StateValidUntilUtc
            {
                get { return _stateValidUntil; }
                set { _stateValidUntil = value; }
            }

            public Dictionary<string, int> CardsTimesBought
            {
                get { return _cardsForSale; }
                set { _cardsForSale = value; }
            }

            /// <summary>
            /// A fresh state expires at today's local midnight, which has already passed, so the
            /// first FillCardItems draws a new offer.
            /// </summary>
            public CardShopState()
            {
                _stateValidUntil = System.DateTime.Today.ToUniversalTime();
            }

            public void Deserialize(Dictionary<string, object> storage)
            {
                LegendarySeenByPlayer = DictionaryField.Get(storage, false, LegendarySeenByPlayerKey);
                IsLegendaryDay = DictionaryField.Get(storage, false, IsLegendaryDayKey);
                // A missing key reads as zero ticks, the earliest DateTime, which also forces a
                // new offer.
                _stateValidUntil = new System.DateTime(DictionaryField.Get(storage, 0L, StateValidUntilKey), System.DateTimeKind.Utc);
                _cardsForSale = SubDictionary.Get(storage, new Dictionary<string, int>(), CardsTimesBoughtKey);
            }

            public Dictionary<string, object> Serialize()
            {
                var data = new Dictionary<string, object>();
                DictionaryField.Set(data, LegendarySeenByPlayerKey, LegendarySeenByPlayer);
                DictionaryField.Set(data, IsLegendaryDayKey, IsLegendaryDay);
                // Stored as ticks so that Deserialize reads it back as a long.
                DictionaryField.Set(data, StateValidUntilKey, _stateValidUntil.Ticks);
                SubDictionary.Set(data, CardsTimesBoughtKey, _cardsForSale);
                return data;
            }
        }

        /// <summary>
        /// Fired once a non-empty store list has been turned into diamond items.
        /// </summary>
        public event System.Action IAPProductsAvailableEvent;
        public event System.Action<ShopItem> ProductBoughtEvent;
        public event System.Action CardShopItemsChangedEvent;
        public event System.Action CardsSeenByPlayerChangedEvent;

        public bool IAPProductsAreAvailable { get; private set; }

        /// <summary>
        /// True only while the current offer is a legendary-day one and the player has seen it. The
        /// setter fires CardsSeenByPlayerChangedEvent only when the stored flag actually changes.
        /// </summary>
        public bool LegendaryCardsSeenByPlayer
        {
            get { return IsStateInLegendaryDay && _cardShopState.LegendarySeenByPlayer; }
            set
            {
                var oldValue = _cardShopState.LegendarySeenByPlayer;
                _cardShopState.LegendarySeenByPlayer = value;
                if (value != oldValue)
                    Utilities.EventTools.Fire(CardsSeenByPlayerChangedEvent);
            }
        }

        public bool IsStateInLegendaryDay
        {
            get { return _cardShopState.IsLegendaryDay; }
        }

        /// <summary>
        /// Compares the local day of the week, not the UTC one, with the configured day, and also
        /// requires the player to qualify through GetLegendaryDayAllowed.
        /// </summary>
        public bool IsTodayLegendaryDay
        {
            get
            {
                return System.DateTime.Now.DayOfWeek == _cardShopProperties.LegendaryDay
                       && GetLegendaryDayAllowed();
            }
        }

        public System.DayOfWeek LegendaryDay
        {
            get { return _cardShopProperties.LegendaryDay; }
        }

        public bool CanGetLegendaryDay
        {
            get { return GetLegendaryDayAllowed(); }
        }

        public System.DateTime CardsValidUntilUtc
        {
            get { return _cardShopState.StateValidUntilUtc; }
        }

        /// <summary>
        /// Read-only views of the current lists. The lists are replaced when rebuilt, so a view
        /// taken earlier keeps showing the old items.
        /// </summary>
        public IList<IAPShopItem> DiamondItems
        {
            get { return _diamondItems.AsReadOnly(); }
        }

        public IList<CardPackShopItem> CardPackItems
        {
            get { return _cardPackItems.AsReadOnly(); }
        }

        public IList<CoinShopItem> CoinItems
        {
            get { return _coinItems.AsReadOnly(); }
        }

        public IList<CardShopItem> CardItems
        {
            get { return _cardItems.AsReadOnly(); }
        }

        /// <summary>
        /// The properties must exist before any later call reads LegendaryDay. A saved dictionary
        /// without the card-shop key yields a fresh CardShopState.
        /// </summary>
        public ShopController(Dictionary<string, object> storage)
        {
            _cardShopProperties = new CardShopProperties();
            Deserialize(storage);
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            _cardShopState = DictionaryField.GetIDictionaryStored(storage, new CardShopState(), CardShopStateKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var data = new Dictionary<string, object>();
            DictionaryField.SetIDictionaryStored(data, CardShopStateKey, _cardShopState);
            return data;
        }

        /// <summary>
        /// Default price points are set before the store list is requested. The list arrives later
        /// through OnIAPListAvailable, while card packs, coins and cards are built at once.
        /// </summary>
        public void Init()
        {
            IAPProductsAreAvailable = false;
            _retryDelay = 1f;

            IAPManager.Instance.SetDefaultPricepoints(new PricepointsProperties().DefaultPricepoints);
            IAPManager.Instance.GetIAPList(OnIAPListAvailable);
            InitFromProperties();
        }

        /// <summary>
        /// Only marks the controller as gone; pending store callbacks check this flag.
        /// </summary>
        public void Delete()
        {
            _destroyed = true;
        }

        /// <summary>
        /// Card packs whose properties report them unavailable are left out.
        /// </summary>
        private void InitFromProperties()
        {
            _cardPackItems = new List<CardPackShopItem>();
            _coinItems = new List<CoinShopItem>();

            foreach (CardPackType type in CardPack.BuyablePacks)
            {
                var properties = new CardPackProperties(type);
                if (properties.IsAvailable)
                    _cardPackItems.Add(ShopItem.CreateCardPackItem(properties));
            }

            var coins = new CoinShopProperties();
            _coinItems = coins.CoinShopItems.Select(x => ShopItem.CreateCoinsItem(x.PriceInDiamonds, x.CoinsAmount)).ToList();

            // Builds the card offer, drawing a new one if the saved one has expired.
            FillCardItems();
        }

        private void OnIAPListAvailable(StoreProduct[] iaps)
        {
            if (_destroyed)
                return;

            // An empty list counts as a failed fetch. The request is repeated after _retryDelay
            // seconds and the delay grows by half each time, e.g. 1, 1.5, 2.25 and so on, up to
            // 60.
            if (iaps.Length == 0)
            {
                Invoker.CoroutineRunner.Run(Invoker.ActionRoutine.InvokeAction(() =>
                {
                    IAPManager.Instance.GetIAPList(OnIAPListAvailable);
                }, _retryDelay));
                _retryDelay = UnityEngine.Mathf.Min(60f, _retryDelay * 1.5f);
                return;
            }

            _retryDelay = 1f;
            // A list arriving again, after a second Init, replaces the items of the one before.
            _diamondItems = new List<IAPShopItem>();

            for (var i = 0; i < iaps.Length; i++)
            {
                var product = new MELRORENStoreProduct(iaps[i]);
                // Identifiers must have four dot-separated parts, and the third names the product
                // kind. Only diamond products become items; the rest are logged and dropped.
                string[] aux = product.StoreProduct.Identifier.Split('.');
                if (aux.Length != 4)
                {
                    UnityEngine.Debug.LogErrorFormat("Can't parse IAP id: {0}", product.StoreProduct.Identifier);
                }
                else if (aux[2] == _diamondsIdentifier)
                {
                    _diamondItems.Add(ShopItem.CreateIAPItem(product));
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("I don't understand what kind of product this is: {0}", product.StoreProduct.Identifier);
                }
            }

            // Set even if no identifier parsed, so listeners may see an empty DiamondItems list.
            IAPProductsAreAvailable = true;
            Utilities.EventTools.Fire(IAPProductsAvailableEvent);
        }

        /// <summary>
        /// Dispatches by item type to the matching payment flow. The busy flag is set before
        /// dispatch, so a second tap during any of the alerts is ignored.
        /// </summary>
        public void TryPurchaseShopItem(ShopItem item)
        {
            if (_isBuyingItem) return;
            _isBuyingItem = true;

            if (item is IAPShopItem)
            {
                TryPurchaseShopItemWithRealMoney(item, (item as IAPShopItem).Product);
            }
            else if (item is CardPackShopItem)
            {
                TryPurchaseShopItemWithDiamonds(item, (item as CardPackShopItem).DiamondsCost);
            }
            else if (item is CoinShopItem)
            {
                TryPurchaseShopItemWithDiamonds(item, (item as CoinShopItem).DiamondCost);
            }
            else if (item is CardShopItem)
            {
                TryPurchaseCardItemWithCoins(item as CardShopItem);
            }
        }

        /// <summary>
        /// Takes an optional alert so it can be passed directly to AddOnHiddenEvent, ending the
        /// purchase when that alert closes.
        /// </summary>
        private void FinishBuyingItem(IXBERO.AlertSystem.Alert alert = null)
        {
            _isBuyingItem = false;
        }

        private void TryPurchaseShopItemWithRealMoney(ShopItem item, MELRORENStoreProduct product)
        {
            if (!IAPManager.IsAvailable)
            {
                UnityEngine.Debug.LogErrorFormat("The IAPManager isn't available, so I can't purchase the following item:\n {0}", item);
                FinishBuyingItem();
                return;
            }

            // The waiting alert stays up until the store answers and is hidden first in the
            // callback, on both success and failure.
            AlertController.Instance.Show<BusyWaitingAlert>();
            IAPManager.Instance.PurchaseProduct(product.StoreProduct, delegate (PurchaseResult x)
            {
                AlertController.Instance.GetAlert<BusyWaitingAlert>().Hide();

                if (!x.Success)
                {
                    AlertController.Instance.Show<GenericAlert>(delegate (GenericAlert alert)
                    {
                        alert.LookLikeOkAlert(IXBERO.Localization.Localization.Key("purchase.failed_title"));
                        // The busy flag is cleared only after the player dismisses the failure
                        // alert.
                        alert.AddOnHiddenEvent(FinishBuyingItem);
                    });
                    return;
                }

                // The success path then grants the diamonds and ends the flow in
                // PostProcessPurchase, passing the order id along.
                Tracking.Instance.TrackTransaction(x.OrderId, x.Product.Identifier, (double)x.Product.Price, 0, 0, x.Product.CurrencyCode);
                PostProcessPurchase(item, x.OrderId);
            });
        }

        /// <summary>
        /// Checks the balance before asking. Diamonds are spent only when the player confirms, and
        /// declining ends the flow.
        /// </summary>
        private void TryPurchaseShopItemWithDiamonds(ShopItem item, long diamondCost)
        {
            var player = RootController.Instance.Player;

            if (player.Diamonds < diamondCost)
            {
                AlertController.Instance.Show<GenericAlert>(delegate (GenericAlert x)
                {
                    x.LookLikeOkAlert(IXBERO.Localization.Localization.Key("you_need_more_diamonds"));
                    x.AddOnHiddenEvent(FinishBuyingItem);
                });
                return;
            }

            AlertController.Instance.Show<GenericAlert>(delegate (GenericAlert x)
            {
                x.LookLikeYesNoAlert(IXBERO.Localization.Localization.Format(IXBERO.Localization.Localization.Key("buy_with_diamonds"), IXBERO.Localization.Localization.Integer(diamondCost)),
                    delegate ()
                    {
                        // Stats are counted before spending. For coin bundles, this cost is the
                        // amount IncreaseTimesDiamondsConverted adds.
                        IncreaseGameStatsForItem(item, diamondCost);
                        player.SpendDiamonds((int) diamondCost);
                        PostProcessPurchase(item);
                    },
                    delegate ()
                    {
                        FinishBuyingItem();
                    });
            });
        }

        private void TryPurchaseShopItemWithCoins(ShopItem item, long coinCost)
        {
            var player = RootController.Instance.Player;

            if (player.Coins < coinCost)
            {
                AlertController.Instance.Show<GenericAlert>(delegate (GenericAlert x)
                {
                    x.LookLikeOkAlert(IXBERO.Localization.Localization.Key("you_need_more_coins"));
                    x.AddOnHiddenEvent(FinishBuyingItem);
                });
                return;
            }

            AlertController.Instance.Show<GenericAlert>(delegate (GenericAlert x)
            {
                x.LookLikeYesNoAlert(IXBERO.Localization.Localization.Format(IXBERO.Localization.Localization.Key("buy_with_coins"), IXBERO.Localization.Localization.Integer(coinCost)),
                    delegate ()
                    {
                        IncreaseGameStatsForItem(item, coinCost);
                        player.SpendCoins((int) coinCost);
                        PostProcessPurchase(item);
                    },
                    delegate ()
                    {
                        FinishBuyingItem();
                    });
            });
        }

        /// <summary>
        /// Opens the card alert, which reports the chosen amount and its cost. Each choice is
        /// checked against the player's coins and confirmed in a second alert. The busy flag stays
        /// set until the card alert itself hides, so several attempts can happen within one flow.
        /// </summary>
        private void TryPurchaseCardItemWithCoins(CardShopItem item)
        {
            var player = RootController.Instance.Player;

            AlertController.Instance.Show<PurchaseCardAlert>(delegate (PurchaseCardAlert x)
            {
                x.SetData(item, delegate (long amount, long cost)
                {
                    // Too few coins only shows a notice; the card alert stays open for another
                    // choice.
                    if (player.Coins < cost)
                    {
                        AlertController.Instance.Show<GenericAlert>(delegate (GenericAlert y)
                        {
                            y.LookLikeOkAlert(IXBERO.Localization.Localization.Key("you_need_more_coins"));
                        });
                    }
                    else
                    {
                        AlertController.Instance.Show<GenericAlert>(delegate (GenericAlert y)
                        {
                            y.LookLikeYesNoAlert(IXBERO.Localization.Localization.Format(IXBERO.Localization.Localization.Key("buy_with_coins"), IXBERO.Localization.Localization.Integer(cost)), () =>
                            {
                                IncreaseGameStatsForItem(item, cost);
                                player.SpendCoins((int) cost);
                                PostProcessCardPurchase(item, amount, cost);
                                // The card alert is hidden after a confirmed purchase, and its
                                // hidden event then ends the flow.
                                x.Hide();
                            }, null);
                        });
                    }
                });

                x.AddOnHiddenEvent(FinishBuyingItem);
            });
        }

        /// <summary>
        /// For coin bundles, the diamond cost is added to the conversion count; for card packs, the
        /// pack type is counted. Other items leave the stats unchanged.
        /// </summary>
        private static void IncreaseGameStatsForItem(ShopItem item, long diamondCost)
        {
            if (item is CoinShopItem)
            {
                RootController.Instance.GameStats.IncreaseTimesDiamondsConverted((int) diamondCost);
            }
            else if (item is CardPackShopItem)
            {
                RootController.Instance.GameStats.IncreaseCardPacksBought(((CardPackShopItem) item).CardPackType);
            }
        }

        /// <summary>
        /// Grants the reward for a paid item and ends its flow. Diamond purchases also mark the
        /// store order as consumed and end the flow only when the success alert hides; pack and
        /// coin purchases end it at once. iapOrderId is used only for diamond purchases.
        /// </summary>
        public void PostProcessPurchase(ShopItem item, string iapOrderId = "")
        {
            if (item is IAPShopItem)
            {
                var dmItem = item as IAPShopItem;
                Tracking.Instance.TrackEvent(EventIDs.DiamondsIapPurchased, dmItem.Product.DiamondsAmount);
                RootController.Instance.Player.AddDiamonds((int) dmItem.Product.DiamondsAmount);
                IAPPurchaseDatabase.MarkPurchaseAsConsumed(iapOrderId);

                AlertController.Instance.Show<GenericAlert>(delegate (GenericAlert alert)
                {
                    alert.LookLikeOkAlert(IXBERO.Localization.Localization.Format(IXBERO.Localization.Localization.Key("purchase.success_desc"),
                        IXBERO.Localization.Localization.Literal(dmItem.Product.StoreProduct.Title)));
                    alert.AddOnHiddenEvent(FinishBuyingItem);
                });
            }
            else if (item is CardPackShopItem)
            {
                var packItem = item as CardPackShopItem;
                var packProps = new CardPackProperties(packItem.CardPackType);

                Tracking.Instance.TrackValueEvent(EventIDs.CardpackPurchase, packItem.DiamondsCost, packProps.BaseKey);
                // Opening the bought pack is handed to the card pack controller.
                RootController.Instance.CardPackController.OpenBoughtCardPack(packItem.CardPackType);
                FinishBuyingItem();
            }
            else if (item is CoinShopItem)
            {
                var coinItem = item as CoinShopItem;
                Tracking.Instance.TrackValueEvent(EventIDs.CoinsPurchase, coinItem.DiamondCost, coinItem.CoinsAmount);
                RootController.Instance.Player.AddCoins((int) coinItem.CoinsAmount);
                FinishBuyingItem();
            }
            else if (item is CardShopItem)
            {
                // A card bought through this method counts as a single copy at the one-copy price.
                // The early return skips the event below, because PostProcessCardPurchase fires it
                // itself, and this branch does not clear the busy flag.
                var cardItem = item as CardShopItem;
                PostProcessCardPurchase(cardItem, 1, cardItem.CoinCost(1));
                return;
            }

            Utilities.EventTools.Fire(ProductBoughtEvent, item);
        }

        private void PostProcessCardPurchase(CardShopItem item, long amount, long cost)
        {
            var cardProperties = new CardProperties(item.CardName);

            Tracking.Instance.TrackValueEvent(EventIDs.CardPurchase, cost, item.CardName);
    
            // Amount label for tracking: One maps to 1, Five to 5, and any other type to level.
            // Combined with the rarity, this gives actions such as rare_5.
            string amountString = item.AmountType == CardShopItem.PurchaseAmountType.One ? "1" :
                                    item.AmountType == CardShopItem.PurchaseAmountType.Five ? "5" : "level";
            Tracking.Instance.TrackEvent(new EventBuilder(EventIDs.CardPurchaseByRarity)
                    .FormatAction(cardProperties.Rarity.ToString().ToLower() + "_" + amountString)
                    .FormatLabel(item.CardName)
                    .WithValue(cost));

            // The card is added first; then the offer's count goes up by the number of copies
            // bought and the items are rebuilt.
            RootController.Instance.Player.AddCard(item.CardName, CardFoundSource.Shop, amount);
            ProcessCardItemAfterPurchase(item, (int)amount);
            
            Utilities.EventTools.Fire(ProductBoughtEvent, item);
        }

        /// <summary>
        /// Raises the bought count of an offered card and rebuilds the card items so they carry the
        /// new count. A card that is not in the current offer is only logged.
        /// </summary>
        public void ProcessCardItemAfterPurchase(CardShopItem item, int timesBought)
        {
            if (_cardShopState.CardsTimesBought.ContainsKey(item.CardName))
            {
                _cardShopState.CardsTimesBought[item.CardName] += timesBought;
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("A card ({0}) was bought, but it doesn't appear in the card state, so its price cannot be updated.", item.CardName);
            }

            FillCardItems();
        }

        /// <summary>
        /// Rebuilds the card items only when the offer has expired or today's legendary status
        /// differs from the stored one.
        /// </summary>
        public void UpdateCardsIfNecessary()
        {
            if (ShouldChooseNewCards(IsTodayLegendaryDay))
            {
                FillCardItems();
            }
        }

        /// <summary>
        /// Draws a new offer when ShouldChooseNewCards says so, moving its expiry forward and
        /// picking up to three cards. It then rebuilds the item list from the offer, drawn fresh or
        /// not.
        /// </summary>
        private void FillCardItems()
        {
            _cardItems = new List<CardShopItem>();
            // Read once so that the expiry check, the choice of rarity and the stored flag all use
            // the same answer.
            bool isTodayLegendaryDay = IsTodayLegendaryDay;

            if (ShouldChooseNewCards(isTodayLegendaryDay))
            {
                if (isTodayLegendaryDay)
                {
                    // A legendary offer lasts until the next local midnight, expressed in UTC,
                    // regardless of the regular interval.
                    _cardShopState.StateValidUntilUtc = System.DateTime.Today.ToUniversalTime() + System.TimeSpan.FromDays(1);
                }
                else
                {
                    // When only the legendary status changed and the offer has not expired, the
                    // expiry stays as it was.
                    if (System.DateTime.UtcNow > _cardShopState.StateValidUntilUtc)
                    {
                        // Normally the new expiry is one interval after the old one, so expiries
                        // stay on a fixed grid.
                        var diff = System.TimeSpan.FromSeconds(_cardShopProperties.NewCardsEverySeconds);
                        var newTime = _cardShopState.StateValidUntilUtc;
                        var newValidUntil = newTime + diff;
                        // If even one step ahead is still in the past, the shop was away for more
                        // than an interval. The cycle then restarts from local midnight (in UTC),
                        // at the first step after now, rather than stepping forward many times.
                        if (System.DateTime.UtcNow > newValidUntil)
                        {
                            newTime = System.DateTime.Today.ToUniversalTime();
                            // Example: with a six-hour interval and now 14 hours after local
                            // midnight, this gives 2 steps, so the offer expires 18 hours after
                            // midnight. Max keeps a zero interval from dividing by zero.
                            long stepsSinceMidnight = (System.DateTime.UtcNow - newTime).Ticks / System.Math.Max(1L, diff.Ticks);
                            newValidUntil = newTime + System.TimeSpan.FromTicks(diff.Ticks * (stepsSinceMidnight + 1));
                        }

                        _cardShopState.StateValidUntilUtc = newValidUntil;
                    }
                }

                // Candidates are the cards unlocked by the territories reached so far, minus the
                // ones on offer right now, so the new offer differs from the old one.
                int highestUnlocked = RootController.Instance.CampaignController.GetHighestUnlockedTerritory().Number;
                var allPossible = CardProperties.AllCardProperties;
                allPossible.RemoveAll(props => props.UnlockTerritory > highestUnlocked || _cardShopState.CardsTimesBought.Contains(kv => kv.Key == props.BaseKey));

                Dictionary<CardProperties.CardRarity, List<CardProperties>> buyableCards = new Dictionary<CardProperties.CardRarity, List<CardProperties>>();
                // Only cards the player already owns and has not maxed are buyable, and each goes
                // into the bucket for its rarity.
                buyableCards[CardProperties.CardRarity.Common] = allPossible.Where(x => FindNonMaxedCardsOfRarity(x, CardProperties.CardRarity.Common));
                buyableCards[CardProperties.CardRarity.Rare] = allPossible.Where(x => FindNonMaxedCardsOfRarity(x, CardProperties.CardRarity.Rare));
                buyableCards[CardProperties.CardRarity.Epic] = allPossible.Where(x => FindNonMaxedCardsOfRarity(x, CardProperties.CardRarity.Epic));
                buyableCards[CardProperties.CardRarity.Legendary] = allPossible.Where(x => FindNonMaxedCardsOfRarity(x, CardProperties.CardRarity.Legendary));

                // The old offer is cleared after it has been used to exclude candidates and before
                // the new cards are added.
                _cardShopState.CardsTimesBought.Clear();

                //Choose cards
                if (isTodayLegendaryDay)
                {
                    ChooseNewCard(CardProperties.CardRarity.Legendary, buyableCards);
                }
                else
                {
                    ChooseNewCard(CardProperties.CardRarity.Common, buyableCards);
                }

                ChooseNewCard(CardProperties.CardRarity.Rare, buyableCards);
                ChooseNewCard(CardProperties.CardRarity.Epic, buyableCards);

                //Do other updates
                _cardShopState.LegendarySeenByPlayer = false;
                _cardShopState.IsLegendaryDay = isTodayLegendaryDay;
            }

            //Fill items
            foreach (var pair in _cardShopState.CardsTimesBought)
            {
                string cardName = pair.Key;
                CardProperties.CardRarity rarity = new CardProperties(cardName).Rarity;
                int timesBought = _cardShopState.CardsTimesBought[cardName];
                int cost = _cardShopProperties.GetCardCostForRarity(rarity);
                _cardItems.Add(new CardShopItem(cost, timesBought, cardName));
            }

            // Fired even when the offer itself did not change.
            Utilities.EventTools.Fire(CardShopItemsChangedEvent);
        }

        /// <summary>
        /// True only for cards of the given rarity that the player owns and that are below max
        /// level; cards the player does not own never qualify.
        /// </summary>
        private bool FindNonMaxedCardsOfRarity(CardProperties cardProperties, CardProperties.CardRarity cardRarity)
        {
            if (cardProperties.Rarity != cardRarity)
                return false;
            
            PlayerCard playerCard = RootController.Instance.Player.GetCardByName(cardProperties.BaseKey);
            return playerCard != null && !playerCard.ReachedMaxLevel;
        }

        /// <summary>
        /// Allowed once the player has found any legendary card, or has unlocked a territory at
        /// least as high as the lowest unlock territory of any legendary. With no legendary cards
        /// defined, the minimum stays at int.MaxValue and the second test only passes at that
        /// territory number.
        /// </summary>
        private bool GetLegendaryDayAllowed()
        {
            var player = RootController.Instance.Player;
            if (player.FoundCardCollection.Contains(card => card.Rarity == CardProperties.CardRarity.Legendary))
            {
                return true;
            }
            else
            {
                int minTerritory = int.MaxValue;
                foreach (var properties in CardProperties.AllCardProperties)
                {
                    if (properties.Rarity == CardProperties.CardRarity.Legendary && properties.UnlockTerritory < minTerritory)
                        minTerritory = properties.UnlockTerritory;
                }

                if (RootController.Instance.CampaignController.GetHighestUnlockedTerritory().Number >= minTerritory)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A new offer is due once the expiry has passed, or when today's legendary status differs
        /// from the one the offer was drawn for, for example on the first day a player qualifies.
        /// </summary>
        private bool ShouldChooseNewCards(bool isTodayLegendaryDay)
        {
            return (System.DateTime.UtcNow > _cardShopState.StateValidUntilUtc)
                    || (_cardShopState.IsLegendaryDay != isTodayLegendaryDay);
        }

        /// <summary>
        /// Steps down through the rarities while the requested list is empty, stopping at Common.
        /// For example, an Epic request with no epic candidates but some rares takes a rare. The
        /// pick is removed from its list so a later slot cannot draw it again, and it enters the
        /// offer with zero bought.
        /// </summary>
        private void ChooseNewCard(CardProperties.CardRarity rarity, Dictionary<CardProperties.CardRarity, List<CardProperties>> buyableCards)
        {
            for (; buyableCards[rarity].Count == 0 && rarity > CardProperties.CardRarity.Common; rarity -= 1)
            {
            }

            if (buyableCards[rarity].Count == 0)
                return;

            var chosenCard = buyableCards[rarity].PickRandom();
            buyableCards[rarity].Remove(chosenCard);
            _cardShopState.CardsTimesBought.Add(chosenCard.BaseKey, 0);
        }
    }
}
