namespace MELROREN.SceneLoading
{
    /// <summary>
    /// Why the game is locked.
    /// </summary>
    public enum LockReason
    {
        BetaEnded,
        NewVersionAvailable
    }
}
