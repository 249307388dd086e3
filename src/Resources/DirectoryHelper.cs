/*
 * Deletes files whose last write is older than the given number of months, in the folder alone or
 * in all subfolders too; folders stay, and a missing folder is left alone.
 */
using System;
using System.IO;

namespace ELVAZO.NetworkClient.Resources
{
    public static class DirectoryHelper
    {
        public static void DeleteFilesFromFolderOlderThanXMonth(string path, int months, bool recursive)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            // Example: months 3 puts the limit three months before now; 0 puts it at now, so
            // nearly every file goes.
            DateTime limit = DateTime.Now.AddMonths(-months);

            foreach (string file in Directory.GetFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                if (File.GetLastWriteTime(file) < limit)
                {
                    File.Delete(file);
                }
            }
        }
    }
}
