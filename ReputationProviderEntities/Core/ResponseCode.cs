/*
 * Four outcome codes for a lookup; every other member is an alias sharing one of those values, so
 * it compares equal to its base code.
 */
namespace ReputationProvider.Entities.Core
{
    public enum ResponseCode
    {
        NotPresent,
        Present,
        FatalError,
        TemporaryError,

        // Names the callers use for the same codes.
        OK = Present,
        SUCCESS = Present,
        Success = Present,
        Unknown = NotPresent,
        NOT_FOUND = NotPresent,
        HashDoesNotExist = NotPresent,
        ServiceFailure = FatalError,
        FAIL = FatalError,
        ErroredOut = FatalError,
        Being_Analyzed = TemporaryError
    }
}
