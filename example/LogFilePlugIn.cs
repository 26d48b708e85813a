using System;
using System.ComponentModel.Composition;
using System.IO;
using ValmeRix.FileWatcherInterfaces;

namespace ValmeRix.FileWatcherExamplePlugIn
{
    /// <summary>
    /// Example plug-in: appends one tab-separated line per call (method, profile, FilePath,
    /// FileName, and for a rename OldFilePath and OldFileName) to FileEvents.log in the working
    /// directory.
    /// </summary>
    [Export(typeof(IFileWatcherPlugIn))]
    public class LogFilePlugIn : IFileWatcherPlugIn
    {
        private const string LOG_FILE = "FileEvents.log";
        private static readonly object _LogLock = new object();

        public void OnFileRenamed(FileEventInfo info) { Append("OnFileRenamed", info); }
        public void OnFileDeleted(FileEventInfo info) { Append("OnFileDeleted", info); }
        public void OnFileCreated(FileEventInfo info) { Append("OnFileCreated", info); }
        public void OnFileChanged(FileEventInfo info) { Append("OnFileChanged", info); }
        public void OnFileFoundAtStartup(FileEventInfo info) { Append("OnFileFoundAtStartup", info); }

        private static void Append(string method, FileEventInfo info)
        {
            var line = String.Join("\t", method, info.Profile.FriendlyName, info.FilePath, info.FileName);
            if (info.OldFilePath != null)
                line += "\t" + info.OldFilePath + "\t" + info.OldFileName;

            // Events arrive on several threads at once.
            lock (_LogLock)
                File.AppendAllText(LOG_FILE, line + Environment.NewLine);
        }
    }
}
