/*
 * On each timed update, refreshes timed card pack discounts once the discount controller reports
 * it is initialized. It then polls free timed pack availability so that its change event can fire.
 */
using MELROREN.Utilities;

namespace MELROREN.CardPacks
{
    public class CardPackTimedHandler : TimedUpdate
    {
        protected override void OnTimedUpdate()
        {
            if (Controller.RootController.Instance.CardPackDiscountController.Initialized)
            {
                Controller.RootController.Instance.CardPackDiscountController.UpdateTimedDiscounts();
            }

            Controller.RootController.Instance.CardPackController.UpdateFreeTimedPackAvailability();
        }
    }
}
