using Zalvedor.Core.Geo;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Message carrying a course over ground.
    /// </summary>
    public interface ICourseMessage
    {
        /// <summary>
        /// Course angle in relation to true north, null when unknown.
        /// </summary>
        Angle? CourseAngleFromTrueNorth { get; }

        /// <summary>
        /// Course angle in relation to magnetic north, null when unknown.
        /// </summary>
        Angle? CourseAngleFromMagneticNorth { get; }
    }
}
