/*
 * Reports whether a file is in use by trying to open it for exclusive read-write access, with no
 * sharing allowed.
 */
using System.IO;

namespace ValmeRix.FileWatcherService
{
    internal static class FileSystem
    {
        public static bool IsFileOpen(string filePath)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                return false;
            }
            catch(IOException)
            {
                // Any IOException counts as open, including FileNotFoundException for a missing
                // file.
                return true;
            }
            finally
            {
                if(fileStream != null)
                    fileStream.Close();
            }
        }
    }
}
