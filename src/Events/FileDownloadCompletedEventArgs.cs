/*
 * Event data for a finished file download. The program name, Listenvariante and Zieldatei travel
 * together in FileDownloadParameter.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class FileDownloadCompletedEventArgs : NetworkClientEventArgs
    {
        public FileDownloadCompletedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public FileDownloadParameter FileDownloadParameter { get; set; }
    }
}
