namespace NGAV.Const
{
    /// <summary>
    /// Enum for detection confidence
    /// </summary>
    public enum DetectionConfidence
    {
        /// <summary>
        /// The levels are in ascending order, so later values mean higher confidence.
        /// </summary>
        Unknown = 0,
        Low,
        Medium,
        High,
    }
}
