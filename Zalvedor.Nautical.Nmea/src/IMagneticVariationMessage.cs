using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Message carrying the magnetic variation.
    /// </summary>
    public interface IMagneticVariationMessage
    {
        /// <summary>
        /// Magnetic variation, positive eastwards, null when not given.
        /// </summary>
        Angle? MagneticVariation { get; }
    }
}
