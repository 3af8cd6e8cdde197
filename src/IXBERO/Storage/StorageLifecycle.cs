namespace IXBERO.Storage
{
    /// <summary>
    /// How long a storage dictionary lives; each lifecycle is saved to its own file.
    /// </summary>
    public enum StorageLifecycle
    {
        /// <summary>The player's progress in the current game; this is what the cloud save pushes.</summary>
        Game,

        /// <summary>Data kept across new games on this device.</summary>
        Forever
    }
}
