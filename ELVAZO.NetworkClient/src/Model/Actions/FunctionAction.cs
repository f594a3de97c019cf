namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Eine Funktion des Bildschirms auslösen.
    /// </summary>
    public class FunctionAction : ScreenAction
    {
        public Screenfunction ChosenFunction { get; set; }
    }
}
