using System;

namespace ELVAZO.NetworkClient.FileMaker
{
    /// <summary>
    /// A file that a list download is written to: the header with the columns' titles and lengths, then the records.
    /// </summary>
    public interface ITargetFile : IDisposable
    {
        void Init(string file, string programName, string listenvariante);

        void WriteHeader(string[] titles, int[] lengths);

        /// <summary>
        /// Writes one record; the values come as they stand in the download, blanks included.
        /// </summary>
        void WriteRecord(string[] values);
    }
}
