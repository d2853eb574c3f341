/*
 * Anti-debug function kinds, numbered from Unknown at 0 to FindWndw at 7.
 */
namespace NGAV.Const
{
    public enum AntiDebugFunctionType
    {
        Unknown = 0,
        QueryDebugPort,
        QueryKernelDebug,
        ModifyLdt,
        HideThread,
        SwitchDesktop,
        BlockInput,
        FindWndw
    }
}
