/*
 * A plain holder of three strings, handed to handlers inside FileDownloadCompletedEventArgs.
 */
namespace ELVAZO.NetworkClient.Events
{
    public class FileDownloadParameter
    {
        public string ProgrammName { get; set; }

        public string Listenvariante { get; set; }

        public string Zieldatei { get; set; }
    }
}
