using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker
{
    /// <summary>
    /// Text in columns, ANSI: a header row, then the values, each column padded to the wider of title and length.
    /// </summary>
    public class TargetFilePrn : ITargetFile
    {
        private StreamWriter writer;
        private int[] widths;

        public void Init(string file, string programName, string listenvariante)
        {
            this.writer = new StreamWriter(file, false, Encoding.GetEncoding(1252));
        }

        public void WriteHeader(string[] titles, int[] lengths)
        {
            this.widths = titles.Select((x, i) => Math.Max(x.Length, lengths[i]) + 1).ToArray();
            this.WriteRecord(titles);
        }

        public void WriteRecord(string[] values)
        {
            this.writer.WriteLine(string.Concat(values.Select((x, i) => x.Trim().PadRight(i < this.widths.Length ? this.widths[i] : 0))).TrimEnd());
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
