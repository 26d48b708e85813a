/*
 * Service entry point: it fixes the main thread's UI culture to en-US, then hands a single
 * WatcherService instance to ServiceBase.Run to host.
 */
using System.Globalization;
using System.ServiceProcess;
using System.Threading;

namespace ValmeRix.FileWatcherService
{
    static class Program
    {
        static void Main()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new WatcherService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
