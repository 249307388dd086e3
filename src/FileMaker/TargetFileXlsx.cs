/*
 * Collects every record in memory as a dictionary keyed by column title. MiniExcel writes the
 * whole workbook only in Dispose, so nothing reaches disk before disposal, and a writer whose Init
 * never ran saves nothing.
 */
using System.Collections.Generic;
using System.Linq;
using MiniExcelLibs;

namespace ELVAZO.NetworkClient.FileMaker
{
    /// <summary>
    /// A Microsoft Excel workbook with one sheet: the header row, then the records.
    /// </summary>
    public class TargetFileXlsx : ITargetFile
    {
        private readonly List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
        private string file;
        private string[] titles;

        public void Init(string file, string programName, string listenvariante)
        {
            this.file = file;
        }

        public void WriteHeader(string[] titles, int[] lengths)
        {
            this.titles = titles;
        }

        public void WriteRecord(string[] values)
        {
            // ToDictionary throws on duplicate titles. Values past the title count are dropped,
            // and missing ones become empty strings.
            this.rows.Add(this.titles.Select((x, i) => new { Title = x, Value = i < values.Length ? values[i].Trim() : string.Empty })
                .ToDictionary(x => x.Title, x => (object)x.Value));
        }

        public void Dispose()
        {
            if (this.file != null)
            {
                MiniExcel.SaveAs(this.file, this.rows, overwriteFile: true);
            }
        }
    }
}
