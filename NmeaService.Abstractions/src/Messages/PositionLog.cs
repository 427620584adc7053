/*
 * Holds one logged position fix: latitude and longitude, plus optional fix time and HDOP, which
 * stay null when the constructor is not given them.
 */
namespace NmeaService.Abstractions.Messages;

public class PositionLog
{
    public PositionLog(double latitude, double longitude, DateTimeOffset? positionTime = null, double? hdop = null)
    {
        Latitude = latitude;
        Longitude = longitude;
        PositionTime = positionTime;
        HDOP = hdop;
    }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public double? HDOP { get; set; }

    public DateTimeOffset? PositionTime { get; set; }
}
