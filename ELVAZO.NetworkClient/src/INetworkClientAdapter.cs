using System;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient
{
    /// <summary>
    /// Ein Adapter, der eine Sitzung mit dem ELVAZO-Server führt. Er meldet alles, was der Server
    /// verlangt, über die Ereignisse; der Client muss jedes davon abonnieren.
    /// </summary>
    public interface INetworkClientAdapter
    {
        /// <summary>
        /// Meldet an und führt die Sitzung, bis der Server sie beendet oder die Verbindung abbricht.
        /// </summary>
        void RunTerminalServerSession(SessionData sessionData);

        event EventHandler<InvalidCharSetEventArgs> InvalidCharSetEvent;

        event EventHandler<ContainerSizeRequestedEventArgs> ContainerSizeRequestedEvent;

        event EventHandler<RequestScreenEventArgs> RequestScreenEvent;

        event EventHandler<NetworkClientEventArgs> ShowStatusEvent;

        event EventHandler<NetworkClientEventArgs> LoggedOn;

        event EventHandler<NetworkClientEventArgs> ExecuteCommand;

        event EventHandler<NetworkClientEventArgs> ClearRememberedLogin;

        event EventHandler<NetworkClientEventArgs> PolicyReceived;

        event EventHandler<ReplaceVarsEventArgs> ReplaceVars;

        event EventHandler<NetworkClientEventArgs> FileDownloadStarted;

        event EventHandler<NetworkClientEventArgs> FileDownloadRecordReceived;

        event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;

        event EventHandler<BinaryFileLoadedEventArgs> BinaryFileLoaded;

        event EventHandler<BinaryFileRequestedEventArgs> BinaryFileRequested;
    }
}
