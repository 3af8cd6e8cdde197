using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.UI;

namespace MELROREN.Tutorial
{
    /// <summary>
    /// The level-up sale: it puts the card packs on discount (for a limited time, or until the
    /// first discounted purchase, as the split test says), badges and points at the store button,
    /// and ends finished once the shop is shown. Leaving Main before that withdraws the discount;
    /// the tutorial then comes again after the next level-up.
    /// </summary>
    public class CardPackDiscountTutorial : TutorialBase
    {
        public CardPackDiscountTutorial(TutorialController controller) : base(controller)
        {
        }

        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();
            var discountHours = new ABTestProperties().CardPackDiscountDurationHours;
            if (discountHours > 0)
            {
                RootController.Instance.CardPackDiscountController.EnableTimedDiscounts(discountHours);
            }
            else
            {
                RootController.Instance.CardPackDiscountController.EnableOneTimeDiscounts();
            }

            Controller.SetStoreBadgeShown();
            ShowCenterText(Localization.Key("tutorial_card_pack_discount"), false);
            PointAt(TutorialPresenter.StoreButtonPointerKey);
            NavigationController.Instance.ViewShownEvent += OnViewShown;
            Loader.UnloadingSceneEvent += OnSceneUnloading;
        }

        public override void OnTutorialEnded()
        {
            NavigationController.Instance.ViewShownEvent -= OnViewShown;
            Loader.UnloadingSceneEvent -= OnSceneUnloading;
            base.OnTutorialEnded();
        }

        private void OnViewShown(ViewController view)
        {
            if (view.name == "ShopView")
            {
                EndTutorial(true, true);
            }
        }

        private void OnSceneUnloading(string sceneName)
        {
            RootController.Instance.CardPackDiscountController.DisableCardPackDiscounts();
            EndTutorial(false, true);
        }
    }
}
