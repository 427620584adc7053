using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Parsed VHW message: heading and speed through water.
    /// </summary>
    public sealed class VhwMessage : NmeaMessage, IHeadingMessage
    {
        /// <summary>
        /// Heading angle in relation to true north.
        /// </summary>
        public Angle? HeadingAngleFromTrueNorth { get; }

        /// <summary>
        /// Heading angle in relation to magnetic north.
        /// </summary>
        public Angle? HeadingAngleFromMagneticNorth { get; }

        /// <summary>
        /// Speed through water.
        /// </summary>
        public Speed? SpeedThroughWater { get; }

        /// <summary>
        /// Initializes an instance of <see cref="VhwMessage"/>.
        /// </summary>
        public VhwMessage(string identifier, Angle? headingAngleFromTrueNorth, Angle? headingAngleFromMagneticNorth,
            Speed? speedThroughWater) : base(identifier)
        {
            HeadingAngleFromTrueNorth = headingAngleFromTrueNorth;
            HeadingAngleFromMagneticNorth = headingAngleFromMagneticNorth;
            SpeedThroughWater = speedThroughWater;
        }

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Identifier)}: {Identifier}, {nameof(HeadingAngleFromTrueNorth)}: {HeadingAngleFromTrueNorth}, {nameof(HeadingAngleFromMagneticNorth)}: {HeadingAngleFromMagneticNorth}, {nameof(SpeedThroughWater)}: {SpeedThroughWater}";
        }
    }
}
