using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    /// <summary>
    /// Der Client soll die Variablen in der Befehlszeile eines externen Programms ersetzen.
    /// </summary>
    public class ReplaceVarsEventArgs : NetworkClientEventArgs
    {
        public string SourceString { get; set; }

        /// <summary>
        /// Vom Client zu setzen: die Befehlszeile mit ersetzten Variablen.
        /// </summary>
        public string TargetString { get; set; }

        public ScreenStructure CurrentScreen { get; set; }

        /// <summary>
        /// Der gewählte Datensatz, wenn das Programm als Popup aufgerufen wurde.
        /// </summary>
        public ScreenRecord CurrentRecord { get; set; }

        public ReplaceVarsEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
