/*
 * ValidText accepts chat text that is non-blank, at most 400 characters, and free of control and
 * bidirectional formatting characters.
 */
namespace Alsatix.Contracts;

public static class TableChatRules
{
    public const int ProtocolVersion = 1;
    public const int MaxLength = 400;

    public static bool ValidText(string? text)
    {
        if (string.IsNullOrWhiteSpace(text) || text.Length > MaxLength)
        {
            return false;
        }

        // Newline and tab are the only control characters allowed, so a lone carriage return
        // fails.
        return !text.Any(c => char.IsControl(c) && c != '\n' && c != '\t')
            && !text.Any(c => c is '\u202A' or '\u202B' or '\u202C' or '\u202D' or '\u202E' or '\u2066' or '\u2067' or '\u2068' or '\u2069');
    }
}

public sealed record TableChatRequest(Guid RequestId, Guid MatchId, string RulesVersion, string Text);
