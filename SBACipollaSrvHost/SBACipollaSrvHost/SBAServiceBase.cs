using System.ServiceProcess;
using log4net;
using EPNetUtils.Helper;
using CipollaServiceLibrary;

namespace SBACipollaSrvHost
{
    /// <summary>
    /// Base for both services: stop permission and a debug stop command are controlled by string
    /// values under one registry key.
    /// </summary>
    public class SBAServiceBase : ServiceBase
    {
        private const int DebugStopCommand = 157;

        private static readonly string RegPath = @"CheckPoint\Endpoint Security";
        private static readonly string ServicesCanStop = "ServicesCanStop";
        private static readonly string AllowProcessStopService = "AllowProcessStopService";

        public SBAServiceBase()
        {
            string servicesCanStop = RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(false), RegPath, ServicesCanStop) as string;
            // Exact, case-sensitive match: a missing value, a non-string value or any other text
            // leaves the service unstoppable through the service manager.
            CanStop = (servicesCanStop == "TRUE");
            // Shutdown notifications are accepted even when CanStop is false.
            CanShutdown = true;
        }

        protected override void OnCustomCommand(int command)
        {
            // Custom command 157 is in the 128–255 range the service manager allows for custom
            // codes; it stops the service only when AllowProcessStopService is exactly "TRUE".
            if (command == DebugStopCommand) {
                string allowProcessStopService = RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(false), RegPath, AllowProcessStopService) as string;
                if (allowProcessStopService == "TRUE")
                    Stop();
            }
        }
    }
}
