/*
 * Client exception type for an item not found in a cache; it carries only a message.
 */
namespace ELVAZO.NetworkClient.Exceptions
{
    public class NotInCacheException : NetworkClientException
    {
        public NotInCacheException(string message)
            : base(message)
        {
        }
    }
}
