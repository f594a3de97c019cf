namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Die Verbindungsdaten des Clients.
    /// </summary>
    public class ConfigClient
    {
        public string ServerAddress { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Null, bis die Darstellungskonfiguration beim Server angefordert wurde.
        /// </summary>
        public ConfigPresentation PresentationConfig { get; set; }
    }
}
