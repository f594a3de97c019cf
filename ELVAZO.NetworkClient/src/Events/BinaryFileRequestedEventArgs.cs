using System.IO;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    /// <summary>
    /// Der Server fordert eine Datei vom Client an.
    /// </summary>
    public class BinaryFileRequestedEventArgs : NetworkClientEventArgs
    {
        public string FileName { get; set; }

        /// <summary>
        /// True, wenn die Datei umgewandelt werden soll.
        /// </summary>
        public bool Convert { get; set; }

        /// <summary>
        /// Vom Client zu setzen: der Inhalt der Datei; null sendet eine leere Datei.
        /// </summary>
        public Stream BinaryStream { get; set; }

        public BinaryFileRequestedEventArgs(string fileName, bool convert, SessionData sessionData)
            : base(sessionData)
        {
            FileName = fileName;
            Convert = convert;
        }
    }
}
