namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server sendet einen Datensatz des Dateidownloads (FDR).
    /// </summary>
    class FileDownloadRecordReceivedServerAction:ServerAction
    {
    }
}
