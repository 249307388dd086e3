/*
 * Event data for a requested binary file: its name, an ImportConvertMode and a settable stream,
 * carried with the session data.
 */
using System.IO;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events
{
    public class BinaryFileRequestedEventArgs : NetworkClientEventArgs
    {
        public BinaryFileRequestedEventArgs(SessionData sessionData)
            : base(sessionData)
        {
        }

        public string FileName { get; set; }

        public ImportConvertMode Convert { get; set; }

        public Stream BinaryStream { get; set; }
    }
}
