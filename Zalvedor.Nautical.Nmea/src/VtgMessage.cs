using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Parsed VTG message: course and speed over ground.
    /// </summary>
    public sealed class VtgMessage : NmeaMessage, ICourseMessage, ISpeedMessage
    {
        /// <summary>
        /// Course angle in relation to true north.
        /// </summary>
        public Angle? CourseAngleFromTrueNorth { get; }

        /// <summary>
        /// Course angle in relation to magnetic north.
        /// </summary>
        public Angle? CourseAngleFromMagneticNorth { get; }

        /// <summary>
        /// Speed over ground.
        /// </summary>
        public Speed SpeedOverGround { get; }

        /// <summary>
        /// Initializes an instance of <see cref="VtgMessage"/>.
        /// </summary>
        public VtgMessage(string identifier, Angle? courseAngleFromTrueNorth, Angle? courseAngleFromMagneticNorth,
            Speed speedOverGround) : base(identifier)
        {
            CourseAngleFromTrueNorth = courseAngleFromTrueNorth;
            CourseAngleFromMagneticNorth = courseAngleFromMagneticNorth;
            SpeedOverGround = speedOverGround;
        }

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Identifier)}: {Identifier}, {nameof(CourseAngleFromTrueNorth)}: {CourseAngleFromTrueNorth}, {nameof(CourseAngleFromMagneticNorth)}: {CourseAngleFromMagneticNorth}, {nameof(SpeedOverGround)}: {SpeedOverGround}";
        }
    }
}
