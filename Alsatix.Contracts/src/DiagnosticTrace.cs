namespace Alsatix.Contracts;

// A random correlation id. It contains no account, phone, device, or secret material.
public static class DiagnosticTrace
{
    public const string Header = "X-Lanromex-Trace";

    public static bool Valid(string? value)
        => value is { Length: 32 } && value.All(char.IsAsciiHexDigit);

    public static string Create() => Guid.NewGuid().ToString("N");

    // `/api/rooms/{real-room-id}` reveals which table was active. Preserve the useful route family
    // while replacing every non-constant value. A new endpoint family appears as `{value}` until
    // its low-cardinality constant is added; it never leaks an identifier silently.
    public static string Route(string path)
    {
        var allowed = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "api", "hubs", "platform", "voice", "negotiate", "accounts", "login", "register", "refresh",
            "social", "calls", "community", "friends", "invitations", "push", "device", "growth",
            "command", "councils", "privacy", "tournaments", "client-release", "health", "ready",
            "eligibility", "media", "me", "catalog"
        };
        return "/" + string.Join('/', (path ?? "").Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Take(5).Select(p => allowed.Contains(p) ? p.ToLowerInvariant() : "{value}"));
    }

    public static string? BusinessId(object command) => command switch
    {
        CommandRequest { CommandId: var id } => id.ToString("N"),
        JoinQueueRequest { TicketId: var ticket } => ticket.ToString("N"),
        TableGiftRequest { RequestId: var request } => request.ToString("N"),
        _ => null
    };
}
