namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Quality of a position as reported by the sentence status.
    /// </summary>
    public enum PositionQuality
    {
        /// <summary>
        /// No status given, or one not understood.
        /// </summary>
        Unspecified,

        /// <summary>
        /// Status 'A': the position is valid.
        /// </summary>
        Valid,

        /// <summary>
        /// Status 'V': the position is not to be trusted.
        /// </summary>
        Warning,
    }
}
