namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server sendet Sicherheitsanweisungen (POL).
    /// </summary>
    class PolicyReceivedServerAction:ServerAction
    {
    }
}
