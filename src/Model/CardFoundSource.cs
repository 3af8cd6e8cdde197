namespace MELROREN.Model
{
    /// <summary>
    /// Where a card was found; stored and sent to the feed as its number.
    /// </summary>
    public enum CardFoundSource
    {
        Undefined,
        Unknown,
        Campaign,
        FreeCardPack,
        Shop,
        Tournament
    }
}
