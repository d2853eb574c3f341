/*
 * Numbering starts at 7 for Get, so Post is 9 and Unknown is 16.
 */
namespace NGAV.Const
{
    public enum HttpAction
    {
        Get = 7,
        Head,
        Post,
        Put,
        Delete,
        Connect,
        Options,
        Trace,
        Intranparent,
        Unknown,
    }
}
