/*
 * Client exception type for a policy problem; it carries only its message.
 */
namespace ELVAZO.NetworkClient.Exceptions
{
    public class PolicyException : NetworkClientException
    {
        public PolicyException(string message)
            : base(message)
        {
        }
    }
}
