namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Datensatz zu einem Feld nachschlagen (SRI).
    /// </summary>
    public class LookupAction : ScreenAction
    {
        public ScreenField ScreenField { get; set; }
    }
}
