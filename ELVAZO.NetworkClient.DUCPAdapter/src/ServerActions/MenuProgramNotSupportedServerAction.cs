namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server meldet, dass ein Programm Menüs nicht unterstützt (MNU).
    /// </summary>
    class MenuProgramNotSupportedServerAction:ServerAction
    {
    }
}
