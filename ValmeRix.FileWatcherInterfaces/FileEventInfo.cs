/*
 * Packages one file event for a plug-in: the file's path and name plus the WatcherProfile it
 * belongs to. It can be built from a plain path or from FileSystemEventArgs. Only the rename case
 * fills the old path and name.
 */
using System;
using System.IO;

namespace ValmeRix.FileWatcherInterfaces
{
    public class FileEventInfo
    {
        public FileEventInfo(string filePath, WatcherProfile profile)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if(profile == null)
            {
                throw new ArgumentNullException("profile");
            }
            // This runs after the null check, so a null path throws ArgumentNullException and an
            // empty or whitespace path throws ArgumentException.
            if (String.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("Must be a valid file path", "filePath");
            }
            this.FilePath = filePath;
            this.FileName = System.IO.Path.GetFileName(filePath);
            this.Profile = profile;
        }
        public FileEventInfo(FileSystemEventArgs fileArgs, WatcherProfile profile)
        {
            if (fileArgs == null)
            {
                throw new ArgumentNullException("fileArgs");
            }
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }
            this.FilePath = fileArgs.FullPath;
            // Name is relative to the watched folder, so a subfolder event can give "sub\a.txt",
            // while the path constructor gives just "a.txt".
            this.FileName = fileArgs.Name;

            // The cast gives null for non-rename events, which leaves OldFilePath and OldFileName
            // null.
            RenamedEventArgs renameEvent = fileArgs as RenamedEventArgs;
            if (renameEvent != null)
            {
                this.OldFileName = renameEvent.OldName;
                this.OldFilePath = renameEvent.OldFullPath;
            }
            
            this.Profile = profile;
        }
        
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string OldFilePath { get; set; }
        public string OldFileName { get; set; }
        public WatcherProfile Profile { get; set; }
    }
}
