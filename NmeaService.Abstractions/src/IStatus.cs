/*
 * Exposes a component's status and description; the default name is its runtime type name.
 */
namespace NmeaService.Abstractions;

public interface IStatus
{
    Status Status { get; }
    string StatusDescription { get; }

    public string ComponentName => GetType().Name;
}
