using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker
{
    /// <summary>
    /// Converts a list download: line 1 holds the columns as Title:Length separated by ';', each further line a record.
    /// </summary>
    public static class FileConverter
    {
        /// <summary>
        /// Records with their fields at the header's widths, in that order.
        /// </summary>
        public static void ConvertFile(string downloadFile, ITargetFile target)
        {
            Convert(downloadFile, target, (line, lengths) =>
            {
                string record = line.PadRight(lengths.Sum());
                int position = 0;
                string[] values = new string[lengths.Length];

                for (int i = 0; i < lengths.Length; i++)
                {
                    values[i] = record.Substring(position, lengths[i]);
                    position += lengths[i];
                }

                return values;
            });
        }

        /// <summary>
        /// Records with their values separated by a tab.
        /// </summary>
        public static void ConvertFileVariable(string downloadFile, ITargetFile target)
        {
            Convert(downloadFile, target, (line, lengths) => line.Split('\t'));
        }

        private static void Convert(string downloadFile, ITargetFile target, Func<string, int[], string[]> split)
        {
            using (StreamReader reader = new StreamReader(downloadFile, Encoding.Default))
            {
                string[] columns = reader.ReadLine().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                string[] titles = columns.Select(x => x.Substring(0, x.LastIndexOf(':')).Trim()).ToArray();
                int[] lengths = columns.Select(x => System.Convert.ToInt32(x.Substring(x.LastIndexOf(':') + 1))).ToArray();
                target.WriteHeader(titles, lengths);

                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        target.WriteRecord(split(line, lengths));
                    }
                }
            }
        }
    }
}
