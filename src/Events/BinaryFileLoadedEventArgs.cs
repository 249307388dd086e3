/*
 * Event data that names a loaded binary file and carries the session data common to client events.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class BinaryFileLoadedEventArgs : NetworkClientEventArgs
    {
        public BinaryFileLoadedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public string FileName { get; set; }
    }
}
