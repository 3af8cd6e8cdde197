namespace IXBERO.AlertSystem {
    /// <summary>
    /// Where an alert is in its show and hide cycle; Showing and Hiding last while its animation
    /// plays.
    /// </summary>
    public enum AlertStatus {
        Hidden,
        Showing,
        Shown,
        Hiding
    }
}
