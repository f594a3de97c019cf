/*
 * Tells the client that a file download has ended, and carries one parameter string along with the
 * session data.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    /// <summary>
    /// Ein Dateidownload ist zu Ende.
    /// </summary>
    public class FileDownloadCompletedEventArgs : NetworkClientEventArgs
    {
        public string FileDownloadParameter { get; set; }

        public FileDownloadCompletedEventArgs(string fileDownloadParameter, SessionData sessionData)
            : base(sessionData)
        {
            FileDownloadParameter = fileDownloadParameter;
        }
    }
}
