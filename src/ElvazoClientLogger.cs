/*
 * Every message ends in a single Trace.WriteLine call. Its category is a level word, CLIENT or
 * DEBUG, followed by the full name of the type the logger was made for. Instances come only from
 * GetLogger, because the constructor is private. The Format and Exception variants build one
 * string and pass it on to Client or Debug.
 */
using System;
using System.Diagnostics;

namespace ELVAZO.NetworkClient.Resources
{
    /// <summary>
    /// Writes the client's log through System.Diagnostics.Trace, under the name of the logging type.
    /// </summary>
    public class ElvazoClientLogger : IElvazoClientLog
    {
        private readonly string name;

        private ElvazoClientLogger(string name)
        {
            this.name = name;
        }

        public static IElvazoClientLog GetLogger(Type type)
        {
            return new ElvazoClientLogger(type.FullName);
        }

        public void Client(string message)
        {
            Trace.WriteLine(message, "CLIENT " + this.name);
        }

        public void ClientFormat(string format, params object[] args)
        {
            this.Client(string.Format(format, args));
        }

        public void Debug(string message)
        {
            Trace.WriteLine(message, "DEBUG " + this.name);
        }

        public void DebugFormat(string format, params object[] args)
        {
            this.Debug(string.Format(format, args));
        }

        /// <summary>
        /// The exception's ToString text goes on a new line after the message, so its type, message
        /// and stack trace land in the same trace entry.
        /// </summary>
        public void DebugException(Exception exception, string message)
        {
            this.Debug(message + Environment.NewLine + exception);
        }

        public void DebugFormatException(Exception exception, string format, params object[] args)
        {
            this.DebugException(exception, string.Format(format, args));
        }
    }
}
