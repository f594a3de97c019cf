/*
 * Carries a file name and a Convert flag, which stay null and false until set.
 */
using System.Net.Sockets;

namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    class BinaryFileRequestedAction:ServerAction
    {
        #region UserDefined
        public string FileName { get; set; }

        public bool Convert { get; set; }
        #endregion
    }
}
