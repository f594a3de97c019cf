namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Bildschirm schliessen (EXIT), beim Herunterfahren des Systems EXSD.
    /// </summary>
    public class ExitAction : ScreenAction
    {
        /// <summary>
        /// True, wenn das System herunterfährt; dann wird CanClose nicht geprüft.
        /// </summary>
        public bool SystemIsShuttingdown { get; set; }
    }
}
