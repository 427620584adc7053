using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Message carrying a heading.
    /// </summary>
    public interface IHeadingMessage
    {
        /// <summary>
        /// Heading angle in relation to true north, null when unknown.
        /// </summary>
        Angle? HeadingAngleFromTrueNorth { get; }

        /// <summary>
        /// Heading angle in relation to magnetic north, null when unknown.
        /// </summary>
        Angle? HeadingAngleFromMagneticNorth { get; }
    }
}
