using System.ComponentModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using RemediationServiceLib.Engine;
using EPNetUtils.Helper;

namespace RemediationService
{
  public class RemediationService : ServiceBase
  {
    private IContainer components;

    public RemediationService()
    {
      // This call is required by the Component Designer.
      InitializeComponent();
    }

    /// <summary>
    ///   Starts this instance.
    /// </summary>
    protected override void OnStart(string[] args)
    {
      // Start on a worker task so OnStart returns at once and the service controller does not time
      // out waiting for it.
      Task.Factory.StartNew(() => Engine.Instance.Start());
    }

    protected override void OnShutdown()
    {
      Engine.Instance.Shutdown();
    }

    /// <summary>
    ///   Stops this instance.
    /// </summary>
    protected override void OnStop()
    {
      Engine.Instance.Shutdown();
    }

    /// <summary>
    /// With CanStop off, this command is the only way to stop the service, and any other code is
    /// ignored.
    /// </summary>
    protected override void OnCustomCommand(int command)
    {
       const int CONTROL_CODE_FORCE_STOP = 157;
       const string ContextKeyPath = @"WeldeVel\Endpoint Security";
      if (command != CONTROL_CODE_FORCE_STOP) return;
      var regKey_32 = RegistryHelper.OpenKey_Software_x86(false);
      // Read from the 32-bit software registry view; a missing value leaves the service running.
      var value = (string)RegistryHelper.GetValueByPath(regKey_32, ContextKeyPath, "AllowProcessStopService");
      if (value == null) { return; }
      // The match is case-sensitive, so only exactly "TRUE" allows the stop.
      if (value != "TRUE") return;
      Stop();
   }

    /// <summary>
    ///   Releases the resources used by the <see cref="T:System.ServiceProcess.ServiceBase" /> class and
    ///   optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">
    ///   true to release both managed and unmanaged resources; false to
    ///   release only unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        components.Dispose();
       
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    ///   Required method for Designer support - do not modify
    ///   the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.ServiceName = Program.ServiceConfig.ServiceName;
      this.CanStop = Program.ServiceConfig.CanStop;
      this.CanShutdown = Program.ServiceConfig.CanShutdown;
    }

    #endregion
  }
}
