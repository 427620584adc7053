/*
 * Holds one heading reading: speed over ground, heading from true and from magnetic north as Angle
 * values, magnetic variation, and the reading's time. Every field is nullable, so a reading may
 * carry only some of them; the parameterless constructor leaves all of them null.
 */
using Zalvedor.Core.Geo;

namespace NmeaService.Abstractions.Messages;

public class HeadingLog
{
    public double? SpeedOverGround { get; set; }
    public Angle? HeadingAngleFromTrueNorth { get; set; }
    public Angle? HeadingAngleFromMagneticNorth { get; set; }
    public Angle? MagneticVariation { get; set; }
    public DateTimeOffset? HeadingDateTime { get; set; }

    public HeadingLog()
    {
    }

    public HeadingLog(DateTimeOffset? dateTime, double? speedOverGround, Angle? headingAngleFromTrueNorth,
        Angle? headingAngleFromMagneticNorth, Angle? magneticVariation)
    {
        HeadingDateTime = dateTime;
        SpeedOverGround = speedOverGround;
        HeadingAngleFromTrueNorth = headingAngleFromTrueNorth;
        HeadingAngleFromMagneticNorth = headingAngleFromMagneticNorth;
        MagneticVariation = magneticVariation;
    }
}
