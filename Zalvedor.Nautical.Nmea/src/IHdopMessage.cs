namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Message carrying a horizontal dilution of precision.
    /// </summary>
    public interface IHdopMessage
    {
        /// <summary>
        /// Horizontal dilution of precision.
        /// </summary>
        double HDOP { get; }
    }
}
