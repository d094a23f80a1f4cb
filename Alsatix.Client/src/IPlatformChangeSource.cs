namespace Alsatix.Client;

// Optional client-platform contract (see docs/architecture.md · Client-platform
// capabilities). It reports an intended server change for a platform where
// reacting to it is meaningful.
public interface IPlatformChangeSource
{
    event Action<string>? ServerChanged;
}
