namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server fragt nach der Anzahl Zeilen eines Containers (CTS).
    /// </summary>
    class CTSRequestedAction:ServerAction
    {
    }
}
