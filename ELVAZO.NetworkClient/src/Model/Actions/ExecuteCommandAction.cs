namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Einen Befehl auf dem Client ausführen.
    /// </summary>
    public class ExecuteCommandAction : ScreenAction
    {
        public string Command { get; set; }
    }
}
