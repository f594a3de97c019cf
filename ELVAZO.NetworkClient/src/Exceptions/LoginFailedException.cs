using System;

namespace ELVAZO.NetworkClient.Exceptions
{
    /// <summary>
    /// Die Verbindung konnte nicht hergestellt werden oder der Server hat die Anmeldung abgelehnt.
    /// </summary>
    public class LoginFailedException : Exception
    {
        public LoginFailedException(string message)
            : base(message)
        {
        }

        public LoginFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
