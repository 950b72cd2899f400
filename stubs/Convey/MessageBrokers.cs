// Stand-in for Convey.MessageBrokers (not served by a registry): the bus publisher, with one
// implementation that keeps in memory what it is given.
using System.Collections.Concurrent;

namespace Convey.MessageBrokers;

public interface IBusPublisher
{
    Task PublishAsync<T>(T message) where T : class;
}

public class InMemoryBusPublisher : IBusPublisher
{
    public ConcurrentQueue<object> Messages { get; } = new();

    public Task PublishAsync<T>(T message) where T : class
    {
        Messages.Enqueue(message);
        return Task.CompletedTask;
    }
}
