namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// Eine Aktion, die der Server ausgelöst hat; ProtocolParser.ParseLine liefert sie, sobald eine
    /// Zeile sie vervollständigt.
    /// </summary>
    abstract class ServerAction
    {
    }
}
