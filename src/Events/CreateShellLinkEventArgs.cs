/*
 * Event data that names the file for a shell link and carries the session data.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class CreateShellLinkEventArgs : NetworkClientEventArgs
    {
        public CreateShellLinkEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public string FileName { get; set; }
    }
}
