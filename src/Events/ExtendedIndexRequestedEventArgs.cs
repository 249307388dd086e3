/*
 * Event data for an extended index request: a settable index string next to the session data.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class ExtendedIndexRequestedEventArgs : NetworkClientEventArgs
    {
        public ExtendedIndexRequestedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public string ExtendedIndex { get; set; }
    }
}
