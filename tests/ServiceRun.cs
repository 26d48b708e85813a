using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace ValmeRix.FileWatcherService.Tests
{
    /// <summary>
    /// Runs the service's Main in its own AppDomain as mono-service does: ServiceBase.Run hands
    /// the services to Mono's RunService hook, and OnStart and OnStop are called on the first.
    /// </summary>
    public class MonoServiceHost : MarshalByRefObject
    {
        private ServiceBase _Service;

        public void Start(string assembly)
        {
            var hook = typeof(ServiceBase).GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic);
            hook.SetValue(null, Delegate.CreateDelegate(hook.FieldType, this, "Run"));
            AppDomain.CurrentDomain.ExecuteAssembly(assembly);
        }

        private void Run(ServiceBase[] services)
        {
            _Service = services[0];
            Call("OnStart", new object[] { new string[0] });
        }

        public void Stop() { Call("OnStop", null); }

        private void Call(string method, object[] args)
        {
            _Service.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_Service, args);
        }
    }

    /// <summary>
    /// The service's folder as the README starts it with mono-service -d: (its assemblies and
    /// configuration, Plugins with the example plug-in, WatcherProfiles.config, the folder Inbox),
    /// the event log kept in files there, and the service in an AppDomain of its own there.
    /// </summary>
    public sealed class ServiceRun : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _PreviousDir = Environment.CurrentDirectory;
        private readonly AppDomain _Domain;
        private readonly MonoServiceHost _Host;

        /// <param name="profiles">WatcherProfile elements; null leaves the profiles file out.</param>
        public ServiceRun(int fileLockTimeoutSeconds, params string[] profiles)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Dir, "Plugins"));
            Directory.CreateDirectory(Path.Combine(Dir, "Inbox", "sub"));
            foreach (var file in Directory.GetFiles(bin, "ValmeRix.*").Concat(Directory.GetFiles(bin, "Microsoft.Practices.*")))
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            File.Copy(Path.Combine(bin, "ValmeRix.FileWatcherExamplePlugIn.dll"), Path.Combine(Dir, "Plugins", "ValmeRix.FileWatcherExamplePlugIn.dll"));
            if (profiles != null)
                File.WriteAllText(Path.Combine(Dir, "WatcherProfiles.config"), "<WatcherProfiles>" + String.Concat(profiles) + "</WatcherProfiles>");
            var config = Path.Combine(Dir, "ValmeRix.FileWatcherService.exe.config");
            File.WriteAllText(config, File.ReadAllText(config)
                .Replace("<value>15</value>", "<value>" + fileLockTimeoutSeconds + "</value>"));

            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Dir, "eventlog"));
            Environment.CurrentDirectory = Dir;
            _Domain = AppDomain.CreateDomain(Dir, null, new AppDomainSetup { ApplicationBase = Dir, ConfigurationFile = config });
            _Host = (MonoServiceHost)_Domain.CreateInstanceAndUnwrap(typeof(MonoServiceHost).Assembly.FullName, typeof(MonoServiceHost).FullName);
        }

        public static string Profile(string name, string path, string mask, bool includeSubfolders)
        {
            return String.Format("<WatcherProfile><FriendlyName>{0}</FriendlyName><PathToWatch>{1}</PathToWatch><FileNameMask>{2}</FileNameMask><IncludeSubfolders>{3}</IncludeSubfolders></WatcherProfile>",
                name, path, mask, includeSubfolders ? "true" : "false");
        }

        public void Start() { _Host.Start(Path.Combine(Dir, "ValmeRix.FileWatcherService.exe")); }
        public void Stop() { _Host.Stop(); }

        /// <summary>The example plug-in's log, read without blocking its writer.</summary>
        public string[] Lines
        {
            get
            {
                var log = Path.Combine(Dir, "FileEvents.log");
                if (!File.Exists(log))
                    return new string[0];
                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>Waits up to ten seconds for a line, and returns whether it came.</summary>
        public bool WaitFor(params string[] fields)
        {
            var line = String.Join("\t", fields);
            for (var i = 0; i < 100; i++)
            {
                if (Array.IndexOf(Lines, line) >= 0)
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            _Host.Stop();
            AppDomain.Unload(_Domain);
            Environment.CurrentDirectory = _PreviousDir;
            Directory.Delete(Dir, true);
        }
    }
}
