namespace MELROREN.CardPacks
{
    /// <summary>
    /// Kind of a card pack; stored as its number, Bronze being the fallback, and parsed by name.
    /// </summary>
    public enum CardPackType
    {
        Bronze,
        Silver,
        Gold,
        Platinum,
        Titanium,
        Free,
        Victories,
        Feline,
        Tutorial1,
        Tutorial2,
        Custom
    }
}
