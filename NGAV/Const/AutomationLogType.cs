/*
 * Two automation log kinds: Records is 0 and TreeExecution is 1.
 */
namespace NGAV.Const
{
    public enum AutomationLogType
    {
        Records = 0,
        TreeExecution
    }
}
