namespace IXBERO.Storage
{
    /// <summary>
    /// Stored data that tells listeners about every value set.
    /// </summary>
    public interface IObservableData
    {
        event ValueChangedEventHandler ValueChangedEvent;
    }
}
