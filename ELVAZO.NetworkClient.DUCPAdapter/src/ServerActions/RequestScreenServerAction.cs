namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server verlangt die Anzeige des aktuellen Bildschirms (SHW).
    /// </summary>
    class RequestScreenServerAction:ServerAction
    {
    }
}
