using System;
using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Parsed RMC message.
    /// </summary>
    public sealed class RmcMessage : NmeaMessage, IPositionMessage, ICourseMessage, ISpeedMessage, IDateTimeMessage, IMagneticVariationMessage
    {
        /// <summary>
        /// Latitude.
        /// </summary>
        public double Latitude { get; }

        /// <summary>
        /// Longitude.
        /// </summary>
        public double Longitude { get; }

        /// <summary>
        /// Date time.
        /// </summary>
        public DateTimeOffset DateTime { get; }

        /// <summary>
        /// Position status (like A, V - see <see cref="PositionQuality"/>).
        /// </summary>
        public char Status { get; }

        /// <summary>
        /// Parsed position quality from status of <see cref="Status"/>.
        /// </summary>
        public PositionQuality Quality => Status switch
        {
            'A' => PositionQuality.Valid,
            'V' => PositionQuality.Warning,
            _ => PositionQuality.Unspecified,
        };

        /// <summary>
        /// Speed over ground in knots.
        /// </summary>
        public Speed SpeedOverGround { get; }
        
        /// <summary>
        /// Magnetic to true variation eastwards
        /// </summary>
        public Angle? MagneticVariation { get; }

        /// <summary>
        /// Course angle.
        /// </summary>
        public Angle? CourseAngleFromTrueNorth { get; }

        /// <summary>
        /// Course angle from magnetic north - unknown for this message type
        /// </summary>
        public Angle? CourseAngleFromMagneticNorth { get; }

        /// <summary>
        /// Speed is given in knots and wrapped as a Speed here.
        /// </summary>
        public RmcMessage(string identifier, DateTimeOffset dateTime, double latitude, double longitude, 
            char status, double speedOverGround, Angle? courseAngleFromTrueNorth, Angle? magneticVariationEastwards) : base(identifier)
        {
            DateTime = dateTime;
            Latitude = latitude;
            Longitude = longitude;
            Status = status;
            SpeedOverGround = Speed.FromKnots(speedOverGround);
            CourseAngleFromTrueNorth = courseAngleFromTrueNorth;
            MagneticVariation = magneticVariationEastwards;
        }

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        public override string ToString()
        {
            // Lists every field with its name for logging.
            return $"{nameof(Identifier)}: {Identifier}, {nameof(DateTime)}: {DateTime}, {nameof(Latitude)}: {Latitude}, {nameof(Longitude)}: {Longitude}, {nameof(Status)}: {Status}, {nameof(SpeedOverGround)}: {SpeedOverGround}, {nameof(CourseAngleFromTrueNorth)}: {CourseAngleFromTrueNorth}, {nameof(MagneticVariation)}: {MagneticVariation}";
        }
    }
}
