namespace MELROREN.IAP
{
    /// <summary>
    /// A store product as the game sells it. Diamond products are named
    /// "&lt;company&gt;.&lt;studio&gt;.diamonds.&lt;amount&gt;", so the amount is read from the id.
    /// </summary>
    public class MELRORENStoreProduct
    {
        private const int IdentifierParts = 4;
        private const int KindPart = 2;
        private const int AmountPart = 3;
        private const string DiamondsKind = "diamonds";

        public MELRORENStoreProduct(StoreProduct storeProduct)
        {
            StoreProduct = storeProduct;
            DiamondsAmount = ReadDiamondsAmount(storeProduct.Identifier);
        }

        public StoreProduct StoreProduct { get; private set; }

        /// <summary>
        /// The diamonds the product gives; 0 for an id that names no diamond amount.
        /// </summary>
        public long DiamondsAmount { get; private set; }

        private static long ReadDiamondsAmount(string identifier)
        {
            string[] parts = (identifier ?? string.Empty).Split('.');
            long amount;
            if (parts.Length != IdentifierParts || parts[KindPart] != DiamondsKind
                || !long.TryParse(parts[AmountPart], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out amount))
            {
                return 0;
            }
            return amount;
        }
    }
}
