namespace Alsatix.Client;

// The platform transport of a client process. It owns the connection's lifetime
// and raises StateChanged when State changes.
public interface IPlatformTransport : IAsyncDisposable
{
    SessionConnectionState State { get; }
    event Action? StateChanged;
    Task StartAsync(CancellationToken cancellationToken);
    Task<T> InvokeAsync<T>(string method, object?[] arguments, CancellationToken cancellationToken);
}

// The public connection state of a session.
public enum SessionConnectionState
{
    Disconnected, Connecting, Connected, Reconnecting
}
