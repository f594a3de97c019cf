using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    /// <summary>
    /// Der Client soll den aktuellen Bildschirm oder die Meldung (SessionData.Message) anzeigen
    /// und die Aktion des Benutzers zurückgeben.
    /// </summary>
    public class RequestScreenEventArgs : NetworkClientEventArgs
    {
        /// <summary>
        /// False bei Meldungen: dann ist nur eine Antwort auf die Meldung möglich.
        /// </summary>
        public bool CanRetrieveAdditionalData { get; set; }

        /// <summary>
        /// Vom Client zu setzen: die Aktion des Benutzers.
        /// </summary>
        public ScreenAction Action { get; set; }

        public RequestScreenEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
