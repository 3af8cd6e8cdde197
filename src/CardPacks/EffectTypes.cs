namespace MELROREN.CardPacks
{
    /// <summary>
    /// What opening a pack gives, in the order the pack view shows it.
    /// </summary>
    public enum EffectTypes
    {
        Card,
        Coins,
        Diamonds
    }
}
