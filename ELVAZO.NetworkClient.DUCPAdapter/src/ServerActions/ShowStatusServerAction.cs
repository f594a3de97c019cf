namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server verlangt die Anzeige des aktuellen Status (STA).
    /// </summary>
    class ShowStatusServerAction:ServerAction
    {
    }
}
