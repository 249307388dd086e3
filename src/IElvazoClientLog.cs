/*
 * A logging contract with a client level and a debug level. The Format variants take string.Format
 * arguments, and the Exception variants attach an exception.
 */
using System;

namespace ELVAZO.NetworkClient.Resources
{
    public interface IElvazoClientLog
    {
        void Client(string message);

        void ClientFormat(string format, params object[] args);

        void Debug(string message);

        void DebugFormat(string format, params object[] args);

        void DebugException(Exception exception, string message);

        void DebugFormatException(Exception exception, string format, params object[] args);
    }
}
