/*
 * Client exception type for a failed remote process; it carries only a message.
 */
namespace ELVAZO.NetworkClient.Exceptions
{
    public class RemoteProcessException : NetworkClientException
    {
        public RemoteProcessException(string message)
            : base(message)
        {
        }
    }
}
