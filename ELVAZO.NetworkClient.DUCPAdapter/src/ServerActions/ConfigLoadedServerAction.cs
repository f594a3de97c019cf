namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server hat die angeforderte Darstellungskonfiguration gesendet (CFG).
    /// </summary>
    class ConfigLoadedServerAction:ServerAction
    {
    }
}
