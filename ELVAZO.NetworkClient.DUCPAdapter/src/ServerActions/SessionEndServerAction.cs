namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server beendet die Sitzung (END).
    /// </summary>
    class SessionEndServerAction:ServerAction
    {
    }
}
