using System;

namespace ELVAZO.NetworkClient.Exceptions
{
    /// <summary>
    /// Der Server hat etwas gesendet oder verlangt, das der Client nicht verarbeiten kann.
    /// </summary>
    public class RemoteProcessException : Exception
    {
        public RemoteProcessException(string message)
            : base(message)
        {
        }
    }
}
