/*
 * Which process field a YARA process signature targets: Path 1, Args 2.
 */
namespace NGAV.Const
{
    public enum PsDataType
    {
        Unknown = 0,
        Path,
        Args
    }
}
