namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Stable support record for failures whose typed exception text must not be
/// copied into arbitrary audio, snack bars, or alerts. Specialized code may
/// attach local context such as the exact board position that failed.
/// </summary>
static class AppFaultLog
{
    public static string? ChessContext { get; set; }

    public static void Record(string id, Exception error) =>
        DeviceDiagnostics.Fault(id, error);

    public static void Report(string id, Exception error)
    {
        // Send only stable diagnostic codes, never settlement hashes or
        // signatures. Normal announcements continue to use localized text.
        if (id.StartsWith("chess.", StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrEmpty(ChessContext))
            DeviceDiagnostics.Record("result.chess.protocol", "chess protocol failure",
                fields: ("chess_code",
                    string.Join(';', ChessContext!.Split(';')
                        .Where(x => !x.TrimStart().StartsWith("match_identity_bound", StringComparison.Ordinal))
                        .Take(3))));
        DeviceDiagnostics.Fault(id, error);
    }
}
