using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    /// <summary>
    /// Welche Zeichen die Verbindung unverändert überträgt.
    /// </summary>
    public class InvalidCharSetEventArgs : NetworkClientEventArgs
    {
        /// <summary>
        /// Je Zeichencode 0 bis 255: true, wenn das Zeichen unverändert zurückkam.
        /// </summary>
        public bool[] AcceptedChars { get; set; }

        public InvalidCharSetEventArgs(bool[] acceptedChars, SessionData sessionData)
            : base(sessionData)
        {
            AcceptedChars = acceptedChars;
        }
    }
}
