namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server verlangt, dass der Client die gespeicherte Anmeldung löscht (CRL).
    /// </summary>
    class ClearRememberedLoginServerAction:ServerAction
    {
    }
}
