/*
 * Hosts two Windows services, Cipolla and the updater, in one process.
 */
using System.ServiceProcess;
using EPNetUtils.Helper.Log;


namespace SBACipollaSrvHost
{
    static class Program
    {
        
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new SBACipolla(),
			    new SbaUpdater()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
