/*
 * Base of the client exception types here, so catching it also catches each of them.
 */
using System;

namespace ELVAZO.NetworkClient.Exceptions
{
    public class NetworkClientException : Exception
    {
        public NetworkClientException(string message)
            : base(message)
        {
        }
    }
}
