namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Zusätzliche Schaltflächen einer Meldung.
    /// </summary>
    public enum MessageButtons
    {
        Empty
    }
}
