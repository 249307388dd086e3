/*
 * Writes each record as one line of trimmed values joined by the separator given at construction.
 * The output is a new Windows-1252 file, which Init creates or overwrites. The header goes through
 * the same path as a record, so titles are trimmed and quoted in the same way. Dispose flushes and
 * closes the writer.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker
{
    /// <summary>
    /// Comma separated values, ANSI, with a header row; values holding the separator or a quote are quoted.
    /// </summary>
    public class TargetFileCsv : ITargetFile
    {
        private readonly char separator;
        private StreamWriter writer;

        public TargetFileCsv(char separator)
        {
            this.separator = separator;
        }

        public void Init(string file, string programName, string listenvariante)
        {
            this.writer = new StreamWriter(file, false, Encoding.GetEncoding(1252));
        }

        public void WriteHeader(string[] titles, int[] lengths)
        {
            this.WriteRecord(titles);
        }

        public void WriteRecord(string[] values)
        {
            this.writer.WriteLine(string.Join(this.separator.ToString(), values.Select(x => this.Quote(x.Trim()))));
        }

        private string Quote(string value)
        {
            // For example, with ';' as the separator, a;b becomes "a;b" and 5"x becomes "5""x",
            // with the inner quote doubled.
            if (value.IndexOf(this.separator) >= 0 || value.IndexOf('"') >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            return value;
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
