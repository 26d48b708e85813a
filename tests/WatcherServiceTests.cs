/*
 * Tests the file watcher service end to end: each test builds a ServiceRun in a fresh temporary
 * folder, creates, changes or holds files there by relative path, and checks the tab-separated
 * lines the example plug-in writes or the errors in Mono's file-based event log. A run is started
 * after any files that should be found at startup exist. WaitFor then polls for one exact line.
 * Leaving the using block stops the service, unloads its AppDomain and deletes the folder. Tests
 * also set MONO_EVENTLOG_TYPE, which is process-wide.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The service resolves Plugins and its profiles file against the one working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValmeRix.FileWatcherService.Tests
{
    public class WatcherServiceTests
    {
        private const string SOURCE = "ValmeRix File Watcher Service";
        /// <summary>
        /// Watches Inbox for *.txt including subfolders; ServiceRun already creates Inbox/sub.
        /// </summary>
        private static readonly string INBOX = ServiceRun.Profile("Inbox", "Inbox", "*.txt", true);

        [Fact]
        public void StartReportsExistingFilesThatMatchTheMask()
        {
            using (var run = new ServiceRun(15, INBOX, ServiceRun.Profile("Flat", "Flat", "*.txt", false)))
            {
                // ServiceRun creates no Flat folder, so this creates Flat and its subfolder.
                Directory.CreateDirectory(Path.Combine("Flat", "sub"));
                // Of these five, c.log fails the mask and Flat/sub/e.txt lies below a profile
                // without subfolders, so three startup lines are expected.
                foreach (var file in new[] { "Inbox/a.txt", "Inbox/sub/b.txt", "Inbox/c.log", "Flat/d.txt", "Flat/sub/e.txt" })
                    File.WriteAllText(file, "x");
                run.Start();

                Assert.True(run.WaitFor("OnFileFoundAtStartup", "Inbox", "Inbox/a.txt", "a.txt"));
                Assert.True(run.WaitFor("OnFileFoundAtStartup", "Inbox", "Inbox/sub/b.txt", "b.txt"));
                Assert.True(run.WaitFor("OnFileFoundAtStartup", "Flat", "Flat/d.txt", "d.txt"));
                // Gives any unexpected extra event time to reach the log before the exact count.
                Thread.Sleep(500);
                Assert.Equal(3, run.Lines.Length);
            }
        }

        [Fact]
        public void LiveEventsReachThePlugIn()
        {
            using (var run = new ServiceRun(15, INBOX))
            {
                run.Start();
                // Fails the *.txt mask; the last assert checks it never reaches the plug-in.
                File.WriteAllText("Inbox/x.log", "x");
                File.WriteAllText("Inbox/sub/s.txt", "x");
                // For live events the asserted name is relative to the watched folder (sub/s.txt),
                // while startup events above give only the file name.
                Assert.True(run.WaitFor("OnFileCreated", "Inbox", "Inbox/sub/s.txt", "sub/s.txt"));
                File.AppendAllText("Inbox/sub/s.txt", "y");
                Assert.True(run.WaitFor("OnFileChanged", "Inbox", "Inbox/sub/s.txt", "sub/s.txt"));
                // Mono's File.Move links and unlinks; a user's mv renames.
                Process.Start("mv", "Inbox/sub/s.txt Inbox/sub/r.txt").WaitForExit();
                // A rename line carries the new path and name, then the old path and name, in the
                // order the plug-in appends them.
                Assert.True(run.WaitFor("OnFileRenamed", "Inbox", "Inbox/sub/r.txt", "sub/r.txt", "Inbox/sub/s.txt", "sub/s.txt"));
                File.Delete("Inbox/sub/r.txt");
                Assert.True(run.WaitFor("OnFileDeleted", "Inbox", "Inbox/sub/r.txt", "sub/r.txt"));
                Assert.DoesNotContain(run.Lines, line => line.Contains("x.log"));
            }
        }

        [Fact]
        public void LockedFileIsReportedOnReleaseOrAfterTheTimeout()
        {
            // Sets a three-second file lock timeout in place of the configured 15.
            using (var run = new ServiceRun(3, INBOX))
            {
                File.WriteAllText("Inbox/released.txt", "x");
                File.WriteAllText("Inbox/held.txt", "x");
                run.Start();
                Assert.True(run.WaitFor("OnFileFoundAtStartup", "Inbox", "Inbox/released.txt", "released.txt"));
                Assert.True(run.WaitFor("OnFileFoundAtStartup", "Inbox", "Inbox/held.txt", "held.txt"));

                // Changed while held open, so the lock is in place before the event.
                var changed = Stopwatch.StartNew();
                using (var file = File.Open("Inbox/released.txt", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    file.WriteByte(1);
                    file.Flush();
                    Thread.Sleep(1000);
                    Assert.DoesNotContain(run.Lines, line => line.StartsWith("OnFileChanged"));
                }
                Assert.True(run.WaitFor("OnFileChanged", "Inbox", "Inbox/released.txt", "released.txt"));
                // The lock was released after about one second, so the event must follow the
                // release, well before the three-second timeout.
                Assert.InRange(changed.Elapsed.TotalSeconds, 1, 2.5);

                using (var file = File.Open("Inbox/held.txt", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    changed.Restart();
                    file.WriteByte(1);
                    file.Flush();
                    // This file stays locked, so the event can only come once the timeout runs
                    // out, hence 2.9 to 5 seconds.
                    Assert.True(run.WaitFor("OnFileChanged", "Inbox", "Inbox/held.txt", "held.txt"));
                    Assert.InRange(changed.Elapsed.TotalSeconds, 2.9, 5);
                }
            }
        }

        [Fact]
        public void StopEndsTheWatching()
        {
            using (var run = new ServiceRun(15, INBOX))
            {
                run.Start();
                File.WriteAllText("Inbox/before.txt", "x");
                Assert.True(run.WaitFor("OnFileCreated", "Inbox", "Inbox/before.txt", "before.txt"));
                run.Stop();
                File.WriteAllText("Inbox/after.txt", "x");
                // Waits long enough that a still-running watcher would have logged after.txt.
                Thread.Sleep(1000);
                Assert.DoesNotContain(run.Lines, line => line.Contains("after.txt"));
            }
        }

        [Fact]
        public void StartErrorsGoToTheEventLogAndTheServiceGoesOn()
        {
            // Null leaves WatcherProfiles.config out, so starting should log a
            // FileNotFoundException yet return normally.
            using (var run = new ServiceRun(15, null))
            {
                run.Start();
                run.Stop();
                Assert.Contains("FileNotFoundException", LoggedMessages());
            }
            // A profile whose folder does not exist should log an ArgumentException; Dispose stops
            // this run.
            using (var run = new ServiceRun(15, ServiceRun.Profile("Gone", "NoSuchFolder", "*.txt", false)))
            {
                run.Start();
                Assert.Contains("ArgumentException", LoggedMessages());
            }
        }

        [Fact]
        public void InstallCreatesTheEventSourceOnce()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Points the event log at an empty folder, so the event source does not exist before
            // the first Install; the second Install must then succeed with the source already
            // present.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            try
            {
                var installer = new ServiceInstaller { Context = new InstallContext() };
                installer.Install(new Hashtable());
                installer.Install(new Hashtable());
                Assert.Equal("Application", EventLog.LogNameFromSourceName(SOURCE, "."));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static string LoggedMessages()
        {
            // Joins the messages of every error entry from the service's source, so Contains finds
            // an exception type name in any of them.
            return String.Concat(new EventLog("Application").Entries.Cast<EventLogEntry>()
                .Where(entry => entry.Source == SOURCE && entry.EntryType == EventLogEntryType.Error)
                .Select(entry => entry.Message));
        }
    }
}
