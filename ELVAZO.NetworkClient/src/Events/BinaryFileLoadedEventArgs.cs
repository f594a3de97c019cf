/*
 * Carries a file loaded from the server to the client: its name, its whole content as bytes, and
 * the session it belongs to.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    /// <summary>
    /// Eine Datei wurde vom Server geladen.
    /// </summary>
    public class BinaryFileLoadedEventArgs : NetworkClientEventArgs
    {
        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public BinaryFileLoadedEventArgs(string fileName, byte[] data, SessionData sessionData)
            : base(sessionData)
        {
            FileName = fileName;
            Data = data;
        }
    }
}
