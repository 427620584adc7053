/*
 * Immutable value pairing a time reading with the name of its source.
 */
namespace NmeaService.Abstractions.Messages;

public readonly struct ExternalClockTime
{
    public ExternalClockTime(DateTimeOffset now, string source)
    {
        UtcNow = now;
        Source = source;
    }

    public DateTimeOffset UtcNow { get; }
    public string Source { get; }
}
