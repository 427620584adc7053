using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Message carrying a speed over ground.
    /// </summary>
    public interface ISpeedMessage
    {
        /// <summary>
        /// Speed over ground.
        /// </summary>
        Speed SpeedOverGround { get; }
    }
}
