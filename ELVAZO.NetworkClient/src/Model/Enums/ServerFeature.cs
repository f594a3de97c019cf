namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Funktionen, die der Server bei der Anmeldung anbietet.
    /// </summary>
    public enum ServerFeature
    {
        /// <summary>
        /// Der Server liefert Darstellungskonfigurationen (CCG), angemeldet als "PRESENTS".
        /// </summary>
        SupportPresents
    }
}
