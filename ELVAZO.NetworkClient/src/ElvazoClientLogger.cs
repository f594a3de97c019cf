/*
 * Wraps a log4net logger behind IElvazoClientLog. The constructor is private, so GetLogger is the
 * only way to get an instance, and each call asks LogManager for the logger of the given type. Key
 * and ClientFormat write at Info level, and the other methods write at Debug.
 */
using System;
using log4net;

namespace ELVAZO.NetworkClient
{
    /// <summary>
    /// Liefert den Logger einer Klasse; die Ausgabe übernimmt log4net. Key und ClientFormat
    /// protokollieren auf der Stufe Info.
    /// </summary>
    public class ElvazoClientLogger : IElvazoClientLog
    {
        private readonly ILog log;

        private ElvazoClientLogger(ILog log)
        {
            this.log = log;
        }

        public static IElvazoClientLog GetLogger(Type type)
        {
            return new ElvazoClientLogger(LogManager.GetLogger(type));
        }

        public void Debug(string message)
        {
            log.Debug(message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            log.DebugFormat(format, args);
        }

        public void Key(string key)
        {
            log.Info(key);
        }

        public void DebugException(Exception exception, string message)
        {
            // log4net takes the message first and the exception second, which is the reverse of
            // this method's parameter order.
            log.Debug(message, exception);
        }

        public void ClientFormat(string format, params object[] args)
        {
            log.InfoFormat(format, args);
        }
    }
}
