namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Hilfetext zu einem Feld anfordern (HLP).
    /// </summary>
    public class FieldHelpAction : ScreenAction
    {
        public ScreenField ScreenField { get; set; }
    }
}
