namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server beginnt einen Dateidownload (FDS).
    /// </summary>
    class FileDownloadStartedServerAction:ServerAction
    {
    }
}
