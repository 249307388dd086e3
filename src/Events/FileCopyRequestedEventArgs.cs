/*
 * Event data for a file copy: a source, a destination and a separate destination file name. A
 * FileCopyMode chooses between overwriting, not overwriting and making an alternate name.
 */
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class FileCopyRequestedEventArgs : NetworkClientEventArgs
    {
        public FileCopyRequestedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public string SourceFile { get; set; }

        public string DestinationFile { get; set; }

        public FileCopyMode Mode { get; set; }

        public string DestinationFileName { get; set; }
    }
}
