/*
 * A client exception that also carries a minimum Version, which a catch block can read next to the
 * message.
 */
using System;

namespace ELVAZO.NetworkClient.Exceptions
{
    public class ClientTooOldException : NetworkClientException
    {
        public ClientTooOldException(string message, Version minimumVersion)
            : base(message)
        {
            this.MinimumVersion = minimumVersion;
        }

        public Version MinimumVersion { get; private set; }
    }
}
