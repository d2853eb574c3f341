/*
 * Record kinds from Unknown at 0 to External at 5; YaraParser dispatches on four of them.
 */
namespace NGAV.Const
{
    public enum DataType
    {
        Unknown = 0,
        File,
        Network,
        Process,
        Registry,
        External, 
    }
}
