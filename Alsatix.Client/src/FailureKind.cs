namespace Alsatix.Client;

/// <summary>The kinds of failure <see cref="NetworkFailure"/> reports.</summary>
public static class FailureKind
{
    public const string Cancelled = "canceled";
    public const string Offline = "network.offline";
    public const string NameResolution = "network.dns";
    public const string Security = "network.tls";
    public const string Timeout = "network.timeout";
    public const string Interrupted = "network.stream";
    public const string HttpStatus = "network.http";
    public const string Unreachable = "network.connection";
    public const string Aborted = "network.canceled";
    public const string Protocol = "network.protocol";
    public const string Unknown = "network.unknown";
}

/// <summary>The connection stages <see cref="NetworkFailure"/> reports.</summary>
public static class FailureStage
{
    public const string Unspecified = "unspecified";
    public const string Connection = "connect";
    public const string NameResolution = "dns";
    public const string Handshake = "tls";
    public const string Transfer = "stream";
    public const string Response = "http";
}
