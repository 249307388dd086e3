/*
 * Carries an archive request string along with the session data that every client event passes on.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class ArchiveRequestEventArgs : NetworkClientEventArgs
    {
        public ArchiveRequestEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public string ArchiveRequest { get; set; }
    }
}
