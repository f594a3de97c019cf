namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Ein Feld direkt bearbeiten; der Datensatz wird sofort nachgeschlagen (SRI).
    /// </summary>
    public class DirectEditAction : ScreenAction
    {
        public ScreenField ScreenField { get; set; }
    }
}
