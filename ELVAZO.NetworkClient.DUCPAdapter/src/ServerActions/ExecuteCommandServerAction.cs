namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server verlangt, dass der Client einen Befehl ausführt (EXE).
    /// </summary>
    class ExecuteCommandServerAction:ServerAction
    {
    }
}
