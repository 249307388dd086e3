/*
 * Client exception type for a failed login; it carries only a message.
 */
namespace ELVAZO.NetworkClient.Exceptions
{
    public class LoginFailedException : NetworkClientException
    {
        public LoginFailedException(string message)
            : base(message)
        {
        }
    }
}
