/*
 * Source lifecycle states, plus a contract for starting a source under a cancellation token.
 */
namespace NmeaService.Abstractions;

public enum Status
{
    Inactive,
    Active,
    Faulted
}
 
public interface ISource
{
    Task Start(CancellationToken ct);
} 
