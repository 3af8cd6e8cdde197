namespace MELROREN.Model
{
    /// <summary>
    /// A card the player can hold.
    /// </summary>
    public interface ICard
    {
    }
}
