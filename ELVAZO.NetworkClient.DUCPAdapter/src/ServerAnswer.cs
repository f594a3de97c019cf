namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Eine Antwortzeile an den Server; ProtocolParser.ComposeAnswer trennt die Werte durch TAB.
    /// </summary>
    internal class ServerAnswer
    {
        public string[] Values { get; set; }

        public ServerAnswer(params string[] values)
        {
            Values = values;
        }
    }
}
