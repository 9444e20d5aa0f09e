// Stand-in for the PubSub package (not served here): an in-process publish/subscribe hub with only
// what the tray client calls.
namespace PubSub;

public class Hub
{
    private readonly object _lock = new();
    private readonly List<(object subscriber, Type type, Func<object, Task> handler)> _handlers = new();

    /// <summary>
    /// Gets the hub shared by the whole process.
    /// </summary>
    public static Hub Default { get; } = new();

    /// <summary>
    /// Calls the handler with each event of type T (or derived from it) published from now on.
    /// </summary>
    public void Subscribe<T>(object subscriber, Action<T> handler) =>
        Subscribe<T>(subscriber, data =>
        {
            handler(data);
            return Task.CompletedTask;
        });

    public void Subscribe<T>(object subscriber, Func<T, Task> handler)
    {
        lock (_lock)
        {
            _handlers.Add((subscriber, typeof(T), data => handler((T)data)));
        }
    }

    /// <summary>
    /// Removes every handler of the subscriber.
    /// </summary>
    public void Unsubscribe(object subscriber)
    {
        lock (_lock)
        {
            _handlers.RemoveAll(h => ReferenceEquals(h.subscriber, subscriber));
        }
    }

    /// <summary>
    /// Publishes a new T.
    /// </summary>
    public void Publish<T>() where T : new() => Publish(new T());

    public void Publish<T>(T data) => PublishAsync(data).GetAwaiter().GetResult();

    public async Task PublishAsync<T>(T data)
    {
        List<Func<object, Task>> handlers;
        lock (_lock)
        {
            handlers = _handlers.Where(h => h.type.IsInstanceOfType(data)).Select(h => h.handler).ToList();
        }

        foreach (var handler in handlers)
        {
            await handler(data).ConfigureAwait(false);
        }
    }
}
