namespace ReputationProvider.Entities.Core
{
    /// <summary>
    /// Core codes, kept apart from the numeric TC codes in ResponseCodeTC.
    /// </summary>
    public enum ResponseCode
    {
        NotPresent,
        Present,
        FatalError,
        TemporaryError
    }
}
