/*
 * Holds one filtered position fix as latitude and longitude, with optional fix time and HDOP that
 * stay null unless passed to the constructor.
 */
namespace NmeaService.Abstractions.Messages;

public class FilteredPosition
{
    public FilteredPosition(double latitude, double longitude, DateTimeOffset? positionTime = null, double? hdop = null)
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
