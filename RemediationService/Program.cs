/*
 * Runs the remediation engine either as a console process or as a Windows service. Interactively,
 * Main starts the shared Engine, blocks until Escape, then shuts it down; otherwise it hands
 * control to the service controller, and the service class reads its name and stop flags from
 * ServiceConfig.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using RemediationServiceLib.Engine;

namespace RemediationService
{
  internal static class Program
  {
    public static ServiceConfig ServiceConfig
    {
      get { return _serviceConfig; }
    }

    /// <summary>
    /// CanStop false means the controller offers no ordinary stop, while shutdown notifications
    /// still arrive.
    /// </summary>
    private static ServiceConfig _serviceConfig = new ServiceConfig()
    {
      ServiceName = "RemediationService",
      Description = "WeldeVel Endpoint File Remediation",
      DisplayName = "WeldeVel Endpoint File Remediation",
      StartType = ServiceStartMode.Automatic,
      CanStop = false,
      CanShutdown = true,
    };

    /// <summary>
    ///   The main entry point for the application.
    /// </summary>
    private static void Main(string[] args)
    {
      // True when launched from a console, false under the service controller.
      if (Environment.UserInteractive)
      {
        Console.WriteLine("Loading Remediation Service As User Mode...");
                Engine.Instance.Start();
                WaitToPressEsc();
                Console.WriteLine("Shutdown...");
                Engine.Instance.Shutdown();
                return;
      }

      ServiceBase.Run(new ServiceBase[] { new RemediationService() });
    }

    private static void WaitToPressEsc() {
      Console.WriteLine("Press Escape to shutdown . . . ");
            ConsoleKeyInfo cki;
            do
            {
                // Passing true keeps pressed keys from being echoed.
                cki = Console.ReadKey(true);
            } while (cki.Key != ConsoleKey.Escape);

        }
  }

  internal class ServiceConfig
  {
    /// <summary>
    /// DefaultValue is only metadata: unset strings stay null and unset flags stay false.
    /// </summary>
    [DefaultValue("")]
    public string Description { get; set; }
    [DefaultValue("")]
    public string DisplayName { get; set; }
    [DefaultValue("")]
    public string ServiceName { get; set; }
    public ServiceStartMode StartType { get; set; }
    [DefaultValue(true)]
    public bool CanStop { get; set; }
    [DefaultValue(true)]
    public bool CanShutdown { get; set; }
  }
}
