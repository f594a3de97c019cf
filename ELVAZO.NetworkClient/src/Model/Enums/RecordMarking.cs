namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Die Markierung eines Datensatzes; sie geht als Zahl an den Server.
    /// </summary>
    public enum RecordMarking
    {
        None,
        Marked
    }
}
