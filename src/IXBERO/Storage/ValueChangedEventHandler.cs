namespace IXBERO.Storage
{
    /// <summary>
    /// Raised when a stored value is set; oldValue is what the key held before.
    /// </summary>
    public delegate void ValueChangedEventHandler(string key, object oldValue, object newValue);
}
