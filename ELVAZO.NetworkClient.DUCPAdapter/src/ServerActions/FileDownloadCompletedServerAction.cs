namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server beendet einen Dateidownload (FDC).
    /// </summary>
    class FileDownloadCompletedServerAction:ServerAction
    {
        #region UserDefined
        public string FileDownloadParameter { get; set; }
        #endregion
    }
}
