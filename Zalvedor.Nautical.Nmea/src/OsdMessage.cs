using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// GPS raw data.
    /// </summary>
    public sealed class OsdMessage : NmeaMessage, IHeadingMessage, ISpeedMessage, ICourseMessage
    {
        /// <summary>
        /// Heading angle in relation to true north.
        /// </summary>
        public Angle? HeadingAngleFromTrueNorth { get; }

        /// <summary>
        /// Heading angle in relation to magnetic north - unknown for this message type.
        /// </summary>
        public Angle? HeadingAngleFromMagneticNorth => null;

        /// <summary>
        /// Speed over ground in knots.
        /// </summary>
        public Speed SpeedOverGround { get; }

        /// <summary>
        /// Course angle from true north.
        /// </summary>
        public Angle? CourseAngleFromTrueNorth { get; }

        /// <summary>
        /// Course angle from magnetic - unknown for this message type.
        /// </summary>
        public Angle? CourseAngleFromMagneticNorth => null;

        /// <summary>
        /// Initialize an instance of <see cref="OsdMessage"/>.
        /// </summary>
        public OsdMessage(
            string identifier, Angle? headingAngleFromTrueNorth,
            Speed speedOverGround,
            Angle? courseAngleFromTrueNorth) : base(identifier)
        {
            HeadingAngleFromTrueNorth = headingAngleFromTrueNorth;
            SpeedOverGround = speedOverGround;
            CourseAngleFromTrueNorth = courseAngleFromTrueNorth;
        }

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        public override string ToString()
        {
            // Course is not printed here even though the message carries it.
            return $"{nameof(Identifier)}: {Identifier}, {nameof(HeadingAngleFromTrueNorth)}: {HeadingAngleFromTrueNorth}, {nameof(SpeedOverGround)}: {SpeedOverGround}";
        }
    }
}
