namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server verlangt die Anzeige einer Meldung (MSG).
    /// </summary>
    class RequestMessageboxServerAction:ServerAction
    {
    }
}
