using System;

namespace ELVAZO.NetworkClient
{
    /// <summary>
    /// Protokollierung des ELVAZO Network Clients.
    /// </summary>
    public interface IElvazoClientLog
    {
        void Debug(string message);

        void DebugFormat(string format, params object[] args);

        /// <summary>
        /// Protokolliert eine Zeitmarke (z.B. "TIME CONNECTING").
        /// </summary>
        void Key(string key);

        void DebugException(Exception exception, string message);

        /// <summary>
        /// Protokolliert eine Meldung an den Client.
        /// </summary>
        void ClientFormat(string format, params object[] args);
    }
}
