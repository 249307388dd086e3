/*
 * Event data for clearing a folder; it carries only the session data.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class ClearFolderEventArgs : NetworkClientEventArgs
    {
        public ClearFolderEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }
    }
}
