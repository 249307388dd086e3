/*
 * Event data for a container size request: a settable integer size plus the session data.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class ContainerSizeRequestedEventArgs : NetworkClientEventArgs
    {
        public ContainerSizeRequestedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public int ContainerSize { get; set; }
    }
}
