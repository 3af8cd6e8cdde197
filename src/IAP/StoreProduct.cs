namespace MELROREN.IAP
{
    /// <summary>
    /// A product of the app store as IAPManager lists it: its id, its title and its price.
    /// </summary>
    public class StoreProduct
    {
        public StoreProduct(string identifier, string title, decimal price, string currencyCode)
        {
            Identifier = identifier;
            Title = title;
            Price = price;
            CurrencyCode = currencyCode;
        }

        /// <summary>
        /// The store's product id, e.g. "com.cardstudio.diamonds.100".
        /// </summary>
        public string Identifier { get; private set; }

        public string Title { get; private set; }

        public decimal Price { get; private set; }

        public string CurrencyCode { get; private set; }
    }
}
