namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Message carrying the number of satellites in use.
    /// </summary>
    public interface ISatelliteMessage
    {
        /// <summary>
        /// Number of satellites used for the fix.
        /// </summary>
        int NumberOfSatellitesUsed { get; }
    }
}
