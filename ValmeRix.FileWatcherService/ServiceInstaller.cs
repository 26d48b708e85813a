/*
 * Registers the service with Windows at install time. The constructor builds the two child
 * installers, and Install runs them before adding an event log source under the same name.
 */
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
        /// <summary>
        /// One name serves as service name, display name, description and event log source, so
        /// changing it changes all four together.
        /// </summary>
        private const string SOURCE = "ValmeRix File Watcher Service";
        private IContainer components;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller serviceProcessInstaller;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service starts automatically and runs under LocalSystem, so installation asks for no
        /// credentials.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = SOURCE;
            this.serviceInstaller.DisplayName = SOURCE;
            this.serviceInstaller.ServiceName = SOURCE;
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // ServiceInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] { this.serviceInstaller, this.serviceProcessInstaller });
        }

        public ServiceInstaller()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            // The base installers run first; if they throw, no event source is created.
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
