/*
 * Three diff tool outcomes: Success 0, Failure 1 and Info 2.
 */
namespace NGAV.Const
{
    public enum DiffToolType
    {
        Success = 0,
        Failure,
        Info
    }
}
