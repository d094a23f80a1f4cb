namespace Alsatix.Client;

// Optional client-platform contract (see docs/architecture.md · Client-platform
// capabilities). A platform whose system kills an idle connection is told the
// server's keep-alive interval.
public interface IPlatformKeepAlive
{
    void UseServerKeepAlive(TimeSpan interval);
}
