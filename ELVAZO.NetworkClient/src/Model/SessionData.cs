using System.Collections.Generic;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Die Daten einer Sitzung: Anmeldung, Serverfunktionen, die offenen Bildschirme und was der
    /// Server zuletzt gesendet hat.
    /// </summary>
    public class SessionData
    {
        public ConfigClient ConfigClient { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Wird vom Adapter vor der Anmeldung gesetzt.
        /// </summary>
        public string LoginLicenseKey { get; set; }

        /// <summary>
        /// Die Funktionen, die der Server bei der Anmeldung angeboten hat.
        /// </summary>
        public List<ServerFeature> ServerFeatures { get; set; }

        /// <summary>
        /// Die offenen Bildschirme; der letzte ist der aktuelle.
        /// </summary>
        public List<ScreenStructure> Screens { get; set; }

        public ScreenMessage Message { get; set; }

        /// <summary>
        /// Der Befehl, den der Client ausführen soll.
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// True, sobald der Server die Sitzung beendet hat.
        /// </summary>
        public bool Terminating { get; set; }

        /// <summary>
        /// Die Einstellungen des Clients, die mit jeder Antwort an den Server gehen.
        /// </summary>
        public Dictionary<string, string> Settings { get; set; }

        public string DownloadFileName { get; set; }

        public string DownloadRecord { get; set; }

        /// <summary>
        /// Die zuletzt empfangenen Sicherheitsanweisungen (AppLocker XML).
        /// </summary>
        public string Policy { get; set; }

        public SessionData()
        {
            ServerFeatures = new List<ServerFeature>();
            Screens = new List<ScreenStructure>();
            Settings = new Dictionary<string, string>();
        }

        public bool IsFeatureSupported(ServerFeature feature)
        {
            return ServerFeatures.Contains(feature);
        }
    }
}
