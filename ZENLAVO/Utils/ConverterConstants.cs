#nullable disable
namespace ZENLAVO.Utils;

internal class ConverterConstants
{
  public static string BI = "BItest";
}
