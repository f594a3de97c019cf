namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Wie der Adapter die nächsten Daten des Servers liest.
    /// </summary>
    internal enum AnswerMode
    {
        /// <summary>
        /// Jede Zeile geht an ProtocolParser.ParseLine.
        /// </summary>
        ScreenAnswer,

        /// <summary>
        /// Die nächste Zeile geht an die Callback-Routine (z.B. ein Feldhilfetext).
        /// </summary>
        SimpleLine,

        /// <summary>
        /// Eine Längenzeile, dann so viele Bytes, die an die Callback-Routine gehen.
        /// </summary>
        Binary
    }
}
