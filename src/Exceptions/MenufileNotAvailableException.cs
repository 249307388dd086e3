/*
 * Client exception type for a menu file that is not available; it carries only a message.
 */
namespace ELVAZO.NetworkClient.Exceptions
{
    public class MenufileNotAvailableException : NetworkClientException
    {
        public MenufileNotAvailableException(string message)
            : base(message)
        {
        }
    }
}
