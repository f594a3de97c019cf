namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server fordert den Zeichensatz des Clients an (CHR).
    /// </summary>
    class CharSetRequestedServerAction:ServerAction
    {
    }
}
