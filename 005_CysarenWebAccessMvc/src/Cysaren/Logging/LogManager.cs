/*
 * Hands out ILog instances named after a type's full name; each Debug call prefixes that name and
 * forwards to Log.LogDebug, so it reaches only appenders whose level is Debug.
 */
using System;

namespace Cysaren.Logging
{
    public interface ILog
    {
        void Debug(string pMessage);

        void Debug(string pMessage, Exception pException);
    }

    /// <summary>
    /// Hands out loggers named after their type; they write debug entries to the Cysaren log.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger<T>()
        {
            // A new logger per call; nothing is cached.
            return new TypeLog(typeof(T).FullName);
        }

        private sealed class TypeLog : ILog
        {
            private readonly string m_Name;

            public TypeLog(string pName)
            {
                m_Name = pName;
            }

            public void Debug(string pMessage)
            {
                Diagnostics.Logging.Log.LogDebug(m_Name + ": " + pMessage);
            }

            public void Debug(string pMessage, Exception pException)
            {
                // The exception goes on a new line through its ToString, which includes its type,
                // message and stack trace.
                Debug(pMessage + Environment.NewLine + pException);
            }
        }
    }
}
