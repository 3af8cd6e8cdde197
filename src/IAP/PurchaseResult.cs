namespace MELROREN.IAP
{
    /// <summary>
    /// The store's answer to a purchase. Only a successful one has an order id, and only then may
    /// the product be given.
    /// </summary>
    public class PurchaseResult
    {
        public PurchaseResult(bool success, string orderId, StoreProduct product)
        {
            Success = success;
            OrderId = orderId;
            Product = product;
        }

        public bool Success { get; private set; }

        public string OrderId { get; private set; }

        public StoreProduct Product { get; private set; }
    }
}
