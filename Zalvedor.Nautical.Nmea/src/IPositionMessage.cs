namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Message carrying a position.
    /// </summary>
    public interface IPositionMessage
    {
        /// <summary>
        /// Latitude in degrees, negative for South.
        /// </summary>
        double Latitude { get; }

        /// <summary>
        /// Longitude in degrees, negative for West.
        /// </summary>
        double Longitude { get; }

        /// <summary>
        /// Quality of the position.
        /// </summary>
        PositionQuality Quality { get; }
    }
}
