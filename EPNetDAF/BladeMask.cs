/*
 * Blade mask value; NetDAF matches its decimal form against license XML.
 */
namespace EPNetDAF
{
    public enum BladeMask
    {
        TE = 131072,
    }
}
