namespace MELROREN.Model
{
    /// <summary>
    /// Kind of a reward; stored as its number under "Type".
    /// </summary>
    public enum RewardType
    {
        Coins,
        Diamonds,
        CardPack,
        Card
    }
}
