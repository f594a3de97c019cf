namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Die Art einer Meldung; der Server nennt sie beim Namen.
    /// </summary>
    public enum MessageType
    {
        MESSAGEBOX_OK,
        MESSAGEBOX_RC,
        LINK_OK
    }
}
