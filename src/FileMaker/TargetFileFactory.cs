/*
 * Maps a file type name to a new target writer, matching case-insensitively. A null name is
 * treated as empty and so reaches the unsupported case. The two CSV variants differ only in
 * separator, a semicolon for csv and a comma for csvc, and txt and dat share the fixed-width
 * writer.
 */
using System;

namespace ELVAZO.NetworkClient.FileMaker
{
    public static class TargetFileFactory
    {
        public static ITargetFile GetInstance(string type)
        {
            switch ((type ?? string.Empty).ToLowerInvariant())
            {
                case "csv":
                    return new TargetFileCsv(';');
                case "csvc":
                    return new TargetFileCsv(',');
                case "xml":
                    return new TargetFileXml();
                case "txt":
                case "dat":
                    return new TargetFileTxt();
                case "prn":
                    return new TargetFilePrn();
                case "accdb":
                    return new TargetFileAccdb();
                case "xlsx":
                    return new TargetFileXlsx();
                default:
                    throw new NotSupportedException(string.Format("Der Dateityp '{0}' wird nicht unterstützt.", type));
            }
        }
    }
}
