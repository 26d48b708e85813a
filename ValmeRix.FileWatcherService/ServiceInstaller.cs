using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;

namespace ValmeRix.FileWatcherService
{
    [RunInstaller(true)]
    public class ServiceInstaller : Installer
    {
        private const string SOURCE = "ValmeRix File Watcher Service";
        private IContainer components;
        private System.ServiceProcess.ServiceInstaller Service;
        private ServiceProcessInstaller Process;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Service = new System.ServiceProcess.ServiceInstaller();
            this.Process = new ServiceProcessInstaller();
            // 
            // Service
            // 
            this.Service.Description = SOURCE;
            this.Service.DisplayName = SOURCE;
            this.Service.ServiceName = SOURCE;
            this.Service.StartType = ServiceStartMode.Automatic;
            // 
            // Process
            // 
            this.Process.Account = ServiceAccount.LocalSystem;
            this.Process.Password = null;
            this.Process.Username = null;
            // 
            // ServiceInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] { this.Service, this.Process });
        }

        public ServiceInstaller()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Creating an event source needs administrative rights, which installation normally
            // has; an existing source is left untouched.
            if (!EventLog.SourceExists(SOURCE))
            {
                EventLog.CreateEventSource(SOURCE, "Application");
            }
        }
    }
}
