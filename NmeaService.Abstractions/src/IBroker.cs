/*
 * Contract for publishing a message of any type, completed asynchronously.
 */
namespace NmeaService.Abstractions;

public interface IBroker
{ 
    Task Publish<T> (T message);
}
