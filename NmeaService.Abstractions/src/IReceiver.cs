/*
 * Contract for a component that asynchronously handles messages of type T.
 */
namespace NmeaService.Abstractions;

public interface IReceiver<T>
{ 
    Task ReceiveAsync(T message);
}
