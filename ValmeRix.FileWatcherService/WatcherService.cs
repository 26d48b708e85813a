/*
 * Runs as a Windows service that loads plug-ins through MEF from a Plugins folder, builds one
 * FileSystemWatcher per configured profile, and forwards file events to every plug-in. OnStart
 * loads plug-ins before setting up watchers, so PlugIns is filled before any event or startup scan
 * reads it. Each watcher is mapped to its profile in a concurrent dictionary, which handlers use
 * to find the profile and to ignore unknown senders. A background worker per profile also scans
 * files that already exist. Handlers wait for a locked file before calling plug-ins, except for
 * deletes, and route exceptions through the FileWatcher exception policy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.ServiceProcess;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace ValmeRix.FileWatcherService
{
    public partial class WatcherService : ServiceBase
    {
        /// <summary>
        /// Name of the Enterprise Library exception-handling policy used by every catch block and
        /// by the scan completion handler.
        /// </summary>
        private const string EX_POLICY = "FileWatcher";
        /// <summary>
        /// Keyed by watcher instance, so the sender of an event leads back to the profile that set
        /// it up.
        /// </summary>
        private ConcurrentDictionary<FileSystemWatcher, ValmeRix.FileWatcherInterfaces.WatcherProfile> _Watchers;

        public WatcherService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Filled by MEF in LoadPlugIns with each exported IFileWatcherPlugIn found in the Plugins
        /// directory.
        /// </summary>
        [ImportMany(typeof(ValmeRix.FileWatcherInterfaces.IFileWatcherPlugIn))]
        private List<ValmeRix.FileWatcherInterfaces.IFileWatcherPlugIn> PlugIns { get; set; }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Must run first, because SetupFileWatchers starts events and scans at once, and
                // both iterate PlugIns.
                LoadPlugIns();
                SetupFileWatchers();
            }
            catch (Exception ex)
            {
                // HandleException applies the policy and returns true when it recommends a
                // rethrow; otherwise the failure is absorbed and OnStart returns normally.
                if (ExceptionPolicy.HandleException(ex, WatcherService.EX_POLICY))
                    throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                // Only the watchers are detached and disposed; startup scans that are still
                // running are not cancelled.
                DeactivateFileWatchers();
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, WatcherService.EX_POLICY))
                    throw;
            }
        }

        private void LoadPlugIns()
        {
            this.PlugIns = new List<ValmeRix.FileWatcherInterfaces.IFileWatcherPlugIn>();

            // A relative path like this is resolved against the application base directory, not
            // the service's working directory.
            using (var catalog = new DirectoryCatalog("Plugins"))
            using (var container = new CompositionContainer(catalog))
            {
                // Satisfies this object's imports, filling PlugIns with the discovered plug-ins.
                container.ComposeParts(this);
            }
        }

        private void DeactivateFileWatchers()
        {
            // Nothing to stop if startup failed before the map was created, or if no profiles were
            // configured.
            if (this._Watchers == null || this._Watchers.Count == 0)
                return;

            foreach (var keyValue in this._Watchers)
            {
                var watcher = keyValue.Key;

                // Events are switched off first, so no new callbacks start while handlers are
                // being removed and the watcher disposed.
                watcher.EnableRaisingEvents = false;
                watcher.Renamed -= new RenamedEventHandler(this.File_Renamed);
                watcher.Deleted -= new FileSystemEventHandler(this.File_DeletedCreatedOrChanged);
                watcher.Changed -= new FileSystemEventHandler(this.File_DeletedCreatedOrChanged);
                watcher.Created -= new FileSystemEventHandler(this.File_DeletedCreatedOrChanged);
                watcher.Dispose();
            }
        }

        private void SetupFileWatchers()
        {
            // An existing map is emptied rather than replaced.
            if (this._Watchers == null)
                this._Watchers = new ConcurrentDictionary<FileSystemWatcher, ValmeRix.FileWatcherInterfaces.WatcherProfile>();
            else
                this._Watchers.Clear();

            // A read or XML error stops setup here and goes to OnStart's catch before any watcher
            // exists.
            var profiles = WatcherProfileDataAccess.GetAll();

            foreach (var profile in profiles)
            {
                // A path that does not exist makes this constructor throw, which ends the loop;
                // watchers created for earlier profiles stay active.
                var watcher = new FileSystemWatcher(profile.PathToWatch);

                // The same mask is reused as the search pattern in the startup scan.
                watcher.Filter = profile.FileNameMask;
                // LastAccess is included, so access-time updates can also raise Changed events.
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                watcher.IncludeSubdirectories = profile.IncludeSubfolders;

                watcher.Created += new FileSystemEventHandler(this.File_DeletedCreatedOrChanged);
                watcher.Changed += new FileSystemEventHandler(this.File_DeletedCreatedOrChanged);
                watcher.Deleted += new FileSystemEventHandler(this.File_DeletedCreatedOrChanged);
                watcher.Renamed += new RenamedEventHandler(this.File_Renamed);

                // Mapped and hooked before raising starts, so no early event is lost or skipped.
                this._Watchers.TryAdd(watcher, profile);
                watcher.EnableRaisingEvents = true;

                //Find any existing files in the folder;
                var worker = new System.ComponentModel.BackgroundWorker();
                // Runs the existing-file scan on a thread-pool thread, so OnStart returns without
                // waiting for large folders.
                worker.DoWork += new System.ComponentModel.DoWorkEventHandler((sender, e) =>
                {
                    // The profile comes in through RunWorkerAsync's argument, not through the loop
                    // variable.
                    var watcherProfile = e.Argument as ValmeRix.FileWatcherInterfaces.WatcherProfile;
                    if (watcherProfile != null)
                        this.CheckForFiles(watcherProfile.PathToWatch, watcherProfile);
                });
                // A failed scan goes through the policy like every other handler.
                worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((sender, e) =>
                {
                    // OnStart has already returned by the time this runs, so a rethrow here never
                    // reaches its catch block.
                    if (e.Error != null && ExceptionPolicy.HandleException(e.Error, WatcherService.EX_POLICY))
                        throw e.Error;
                });
                // Each profile gets its own worker, so scans of different profiles can overlap
                // each other and live events.
                worker.RunWorkerAsync(profile);
            }
        }

        private void CheckForFiles(string folderPath, ValmeRix.FileWatcherInterfaces.WatcherProfile profile)
        {
            // Files are handed over one at a time, each after its own lock wait, so a profile's
            // scan runs sequentially and recurses depth-first when IncludeSubfolders is set.
            foreach (var filePath in Directory.GetFiles(folderPath, profile.FileNameMask))
                File_FoundAtStartup(filePath, profile);

            if (profile.IncludeSubfolders)
            {
                foreach (var subfolder in Directory.GetDirectories(folderPath))
                    CheckForFiles(subfolder, profile);
            }
        }

        private void File_FoundAtStartup(String filePath, ValmeRix.FileWatcherInterfaces.WatcherProfile profile)
        {
            try
            {
                // After FileLockTimeoutSeconds the plug-ins are called even if the file is still
                // locked.
                WaitForFileOrTimeout(filePath);

                // An exception from one plug-in skips the remaining plug-ins for this file; the
                // scan moves on to the next file unless the policy rethrows.
                foreach (var plugIn in this.PlugIns)
                    plugIn.OnFileFoundAtStartup(new ValmeRix.FileWatcherInterfaces.FileEventInfo(filePath, profile));
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, WatcherService.EX_POLICY))
                    throw;
            }
        }

        private void File_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                var watcher = sender as FileSystemWatcher;
                // Events from a watcher not in the map, such as one left over after the map was
                // cleared, are ignored.
                if (watcher == null || !this._Watchers.ContainsKey(watcher))
                    return;

                // Only the new path is waited on, because the old name no longer exists.
                WaitForFileOrTimeout(e.FullPath);

                foreach (var plugIn in this.PlugIns)
                    plugIn.OnFileRenamed(new ValmeRix.FileWatcherInterfaces.FileEventInfo(e, this._Watchers[watcher]));
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, WatcherService.EX_POLICY))
                    throw;
            }
        }

        private void File_DeletedCreatedOrChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                var watcher = sender as FileSystemWatcher;
                if (watcher == null || !this._Watchers.ContainsKey(watcher))
                    return;

                foreach (var plugIn in this.PlugIns)
                {
                    var evtInfo = new ValmeRix.FileWatcherInterfaces.FileEventInfo(e, this._Watchers[watcher]);

                    switch (e.ChangeType)
                    {
                        // Deletes are passed on without waiting, since there is no file left to
                        // open.
                        case WatcherChangeTypes.Deleted:
                            plugIn.OnFileDeleted(evtInfo);
                            break;
                        case WatcherChangeTypes.Created:
                            // The wait runs inside the plug-in loop. With two plug-ins and a file
                            // locked for 3 s, the first call waits about 3 s, and the second check
                            // returns at once.
                            WaitForFileOrTimeout(e.FullPath);
                            plugIn.OnFileCreated(evtInfo);
                            break;
                        case WatcherChangeTypes.Changed:
                            WaitForFileOrTimeout(e.FullPath);
                            plugIn.OnFileChanged(evtInfo);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex, WatcherService.EX_POLICY))
                    throw;
            }
        }

        /// <summary>
        /// Returns at once if the file is missing or free. Otherwise it polls every 500 ms until
        /// the file is free or deleted, or the timeout passes, and never reports which of these
        /// ended it. With a 15-second timeout, a file held throughout is checked about 30 times.
        /// </summary>
        private static void WaitForFileOrTimeout(string filePath)
        {
            //Give the file plenty of time to be released by the writer.
            if (!File.Exists(filePath) || !FileSystem.IsFileOpen(filePath))
                return;

            var startTime = DateTime.Now;
            TimeSpan totalTime;
            do
            {
                System.Threading.Thread.Sleep(500);

                // A file deleted during the wait also ends it.
                if (!File.Exists(filePath) || !FileSystem.IsFileOpen(filePath))
                    break;

                // Measured after each sleep, so once a lock is seen the loop always sleeps at
                // least once.
                totalTime = DateTime.Now - startTime;
            }
            while (totalTime.TotalSeconds < Properties.Settings.Default.FileLockTimeoutSeconds);
        }
    }
}
