namespace Alsatix.Client;

// Optional client-platform contract (see docs/architecture.md · Client-platform
// capabilities). Active recovery is for platform foreground/probe paths.
public interface IPlatformConnectionRecovery
{
    Task RecoverAsync(bool probeConnected, CancellationToken cancellationToken);
}
