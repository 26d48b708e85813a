/*
 * Callbacks through which a plug-in receives a FileEventInfo for renamed, deleted, created,
 * changed and startup-found files.
 */
namespace ValmeRix.FileWatcherInterfaces
{
    public interface IFileWatcherPlugIn
    {
        void OnFileRenamed(FileEventInfo info);
        void OnFileDeleted(FileEventInfo info);
        void OnFileCreated(FileEventInfo info);
        void OnFileChanged(FileEventInfo info);
        void OnFileFoundAtStartup(FileEventInfo info);
    }
}
