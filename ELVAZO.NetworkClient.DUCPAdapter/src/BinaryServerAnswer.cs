using System.IO;

namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Eine Datei an den Server: die Zeile nennt nur die Länge, die Bytes schreibt der Adapter
    /// danach selbst.
    /// </summary>
    internal class BinaryServerAnswer : ServerAnswer
    {
        public Stream BinaryStream { get; set; }

        public BinaryServerAnswer(long length, Stream binaryStream)
            : base(length.ToString())
        {
            BinaryStream = binaryStream;
        }
    }
}
