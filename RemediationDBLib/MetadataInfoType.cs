/*
 * Names metadata kinds by fixed numbers; the separate major/minor version entries are obsolete.
 */
namespace RemediationDBLib
{
    public enum MetadataInfoType
    {
        [System.Obsolete]
        DbMajorVersion = 0,
        [System.Obsolete]
        DbMinorVersion = 1,
        /// <summary>
        /// DbVersion keeps value 2 even if the obsolete entries are removed.
        /// </summary>
        DbVersion = 2,
    }
}
