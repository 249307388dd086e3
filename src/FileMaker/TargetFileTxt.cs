using System.IO;
using System.Linq;
using System.Text;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.FileMaker
{
    /// <summary>
    /// Text with fixed lengths, ANSI, no header: each value padded or cut to its column's length (also for DAT).
    /// </summary>
    public class TargetFileTxt : ITargetFile
    {
        private StreamWriter writer;
        private int[] lengths;

        public void Init(string file, string programName, string listenvariante)
        {
            this.writer = new StreamWriter(file, false, Encoding.GetEncoding(1252));
        }

        public void WriteHeader(string[] titles, int[] lengths)
        {
            this.lengths = lengths;
        }

        public void WriteRecord(string[] values)
        {
            this.writer.WriteLine(string.Concat(values.Select((x, i) => i < this.lengths.Length ? x.PadExactRight(this.lengths[i]) : x)));
        }

        public void Dispose()
        {
            if (this.writer != null)
            {
                this.writer.Dispose();
            }
        }
    }
}
