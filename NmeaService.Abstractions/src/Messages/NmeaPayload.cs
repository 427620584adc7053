/*
 * Wraps one raw NMEA text payload string, settable after construction.
 */
namespace NmeaService.Abstractions.Messages;

public class NmeaPayload
{
    public NmeaPayload(string pload)
    {
        payload = pload;
    }

    public string payload { get; set; }
}
