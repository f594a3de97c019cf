using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    /// <summary>
    /// Der Server fragt, wie viele Zeilen ein Container in Normalgrösse zeigen kann.
    /// </summary>
    public class ContainerSizeRequestedEventArgs : NetworkClientEventArgs
    {
        /// <summary>
        /// Vom Client zu setzen: die Anzahl Zeilen.
        /// </summary>
        public int ContainerSize { get; set; }

        public ContainerSizeRequestedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
