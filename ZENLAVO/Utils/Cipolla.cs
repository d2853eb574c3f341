using System.Diagnostics;

#nullable disable
namespace ZENLAVO.Utils;

internal class Cipolla
{
  private const string CIPOLLA_PROC_NAME = "SBACipollaSrvHost";

  public static bool IsAlive(bool OutputLog)
  {
    if (Process.GetProcessesByName("SBACipollaSrvHost").Length != 0)
      return true;
    if (OutputLog)
      Logger.Error("Cipolla is not running");
    return false;
  }
}
