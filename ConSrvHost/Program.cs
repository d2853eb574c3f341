/*
 * Sets up logging from an XML file beside the executable, then hosts two WCF services, Cipolla and
 * CipollaRoot, each on its own named-pipe address. Both hosts get the same behaviour extension and
 * are opened, their endpoints are logged, and the process waits for a key press before closing
 * both.
 */
using System;
using System.Reflection;
using CipollaServiceLibrary;
using System.ServiceModel;
using System.Diagnostics;

using EPNetUtils.Helper.Log;

using log4net;

namespace ConSrvHost
{
    class Program
    {
        static void Main(string[] args)
        {
            // il file di configurazione del log4net è nella stessa cartella dell'assembly in esecuzione
            string loc = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The name is fixed, so this file must ship in the same folder as the assembly.
            string loggerConfPath = System.IO.Path.Combine(loc, "EVLEVIACipollaSrvHost.log.xml");

            Loghelper.CreateInstance(loggerConfPath);
            ILog _Log = Loghelper.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            _Log.InfoFormat("########## Cipolla Created ########## in Process {0} PID={1} ##########", Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id);

            // Named pipes accept only callers on the same machine, and each host needs its own
            // base address.
            using (ServiceHost serviceHost = new ServiceHost(typeof(Cipolla), new Uri("net.pipe://localhost/Cipolla")))
            using (ServiceHost serviceRootHost = new ServiceHost(typeof(CipollaRoot), new Uri("net.pipe://localhost/CipollaRoot")))
            {
                // The behaviour is added before Open because a host's description cannot be
                // changed once it is open.
                WcfSecuredHelper.SecureWcfBehaviourExtension.AddSecureWcfBehaviour(serviceHost);
                // Open the ServiceHost to start listening for messages. 
                serviceHost.Open();
                WcfSecuredHelper.SecureWcfBehaviourExtension.AddSecureWcfBehaviour(serviceRootHost);
                // Open the ServiceHost to start listening for messages. 
                serviceRootHost.Open();
                // The service can now be accessed.
                _Log.Info("The service is running and is listening on:");
                foreach (var item in serviceHost.Description.Endpoints)
                {
                    _Log.InfoFormat($"{item.Address.ToString()} ({item.Binding.Name})");
                }

                foreach (var item in serviceRootHost.Description.Endpoints)
                {
                    _Log.InfoFormat($"{item.Address.ToString()} ({item.Binding.Name})");
                }

                _Log.InfoFormat("\n\nPress any key to stop the WCF service.");
                // Main blocks here while the open hosts keep serving requests on other threads.
                Console.ReadKey();

                serviceHost.Close();
                serviceRootHost.Close();
            }
        }
    }
}
