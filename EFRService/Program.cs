using System;
using System.ServiceModel;
using System.Threading;

namespace FRService.Host
{
    /// <summary>
    /// The EFR service: hosts FRService at the endpoints of EFRService.exe.config until Enter or
    /// end of input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (var host = new ServiceHost(typeof(Library.FRService)))
            {
                host.Open();
                foreach (var endpoint in host.Description.Endpoints)
                    Console.WriteLine("FRService listening on {0}", endpoint.Address);
                if (Console.In.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            Telemetry.EPTelemetry.Instance.Dispose();
        }
    }
}
