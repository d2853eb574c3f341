using System;
using System.ServiceProcess;
using EPNetUtils.Helper;

namespace EPNetUtils.ServicesHelper
{
    /// <summary>
    /// Stops and starts the product's services through the service control manager.
    /// </summary>
    public static class ServicesHelper
    {
        /// <summary>
        /// Sets the AllowProcessStopService flag, which the services read before honouring the stop
        /// command, under every vendor's Endpoint Security key that exists.
        /// </summary>
        public static void SetRegStopServices(bool allow)
        {
            using (var software = RegistryHelper.OpenKey_Software_x86(false))
            {
                foreach (var vendor in software.GetSubKeyNames())
                {
                    var path = vendor + @"\Endpoint Security";
                    using (var key = software.OpenSubKey(path))
                    {
                        if (key != null)
                            RegistryHelper.SetValueByPath(software, path, "AllowProcessStopService", allow ? "TRUE" : "FALSE");
                    }
                }
            }
        }

        public static void StartService(ServiceController service, TimeSpan timeout)
        {
            service.Refresh();
            if (service.Status != ServiceControllerStatus.Running)
                service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, timeout);
        }

        /// <summary>
        /// Sends the service its own stop command (the services refuse the plain stop) and waits for it to stop.
        /// </summary>
        public static void StopService(ServiceController service, TimeSpan timeout, int stopCommand)
        {
            service.Refresh();
            if (service.Status == ServiceControllerStatus.Stopped)
                return;
            service.ExecuteCommand(stopCommand);
            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
        }
    }
}
