/*
 * Carries one logged event: its time, type, data text and source name. The parameterless
 * constructor leaves every property at its default for setting later; the other fills all four.
 */
namespace NmeaService.Abstractions.Messages;

public class CustomEventLog
{
    public CustomEventLog()
    {
    }

    public CustomEventLog(DateTimeOffset eventTime, string eventType, string eventData, string eventSource)
    {
        EventTime = eventTime;
        EventType = eventType;
        EventData = eventData;
        EventSource = eventSource;
    }

    public DateTimeOffset EventTime { get; set; }
    public string EventType { get; set; }
    public string EventData { get; set; }
    public string EventSource { get; set; }
}
