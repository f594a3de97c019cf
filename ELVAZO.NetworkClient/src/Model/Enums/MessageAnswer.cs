namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Die Antwort des Benutzers auf eine Meldung.
    /// </summary>
    public enum MessageAnswer
    {
        Ok,
        Yes,
        No,
        Cancel
    }
}
