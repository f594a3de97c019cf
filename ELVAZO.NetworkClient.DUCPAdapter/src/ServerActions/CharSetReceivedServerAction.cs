namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Server sendet den Zeichensatz so zurück, wie er ihn empfangen hat (CHS).
    /// </summary>
    class CharSetReceivedServerAction:ServerAction
    {
        #region UserDefined
        public string ServerCharSet { get; set; }
        #endregion
    }
}
