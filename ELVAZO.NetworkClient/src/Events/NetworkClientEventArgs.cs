using System;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    /// <summary>
    /// Die Daten eines Ereignisses des Adapters: die Sitzung, um die es geht.
    /// </summary>
    public class NetworkClientEventArgs : EventArgs
    {
        public SessionData SessionData { get; set; }

        public NetworkClientEventArgs(SessionData sessionData)
        {
            SessionData = sessionData;
        }
    }
}
