/*
 * Defines player search result records and folds names and queries into one comparable key. That
 * key is split into words and two-character grams, matched by word containment, and read as a
 * positive player number.
 */
using System;
using System.Linq;
using System.Text;

namespace Alsatix.Contracts;

public sealed record PlayerSearchResult(Guid PlayerId, long PublicNumber, string DisplayName, string Avatar, string CountryCode, string Relationship);
public sealed record PlayerSearchPage(PlayerSearchResult[] Players, bool HasMore);
public sealed record PlayerFriendRequest(Guid PlayerId);

public static class PlayerSearch
{
    public const int Limit = 20;

    public static string Key(string value)
    {
        // NFKD decomposition splits composed letters into base plus combining marks before
        // lowercasing. The marks, tatweel and directional or zero-width controls are then dropped.
        var output = new StringBuilder();
        // Search the canonical name people recognize, not the invisible accidental spacing inside it.
        foreach (var raw in (value ?? "").Normalize(NormalizationForm.FormKD).ToLowerInvariant())
        {
            // Read marks the same as people usually type them.
            if (raw is >= '\u0640' and <= '\u0640' or >= '\u064B' and <= '\u065F' or >= '\u0670' and <= '\u0670'
                or >= '\u0610' and <= '\u061A' or >= '\u06D6' and <= '\u06ED'
                or >= '\u200B' and <= '\u200F' or >= '\u202A' and <= '\u202E' or >= '\u2066' and <= '\u2069'
                or >= '\u0300' and <= '\u036F')
                continue;
            // Arabic-Indic and Eastern Arabic-Indic digits map to ASCII, so '٣' becomes '3'.
            var chr = raw is >= '٠' and <= '٩' ? (char)('0' + raw - '٠') : raw is >= '۰' and <= '۹' ? (char)('0' + raw - '۰') : raw;
            // One canonical letter and number form avoid alternative keyboard encodings.
            chr = chr == 'ٱ' ? 'ا' : chr == 'ى' ? 'ي' : chr == 'ة' ? 'ه' : chr == 'ی' ? 'ي' : chr == 'ک' ? 'ك' : chr;
            // Runs of other characters collapse into one space, never leading. The final Trim
            // removes a trailing one, so "  Ali--Hassan " gives "ali hassan".
            if (char.IsLetterOrDigit(chr))
                output.Append(chr);
            else if (output.Length > 0 && output[^1] != ' ')
                output.Append(' ');
        }
        return output.ToString().Trim();
    }

    public static string[] Words(string value) => Key(value).Split(' ', StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
    /// <summary>
    /// Overlapping two-character pieces per word, so "ali" gives "al" and "li", and one-letter
    /// words give none.
    /// </summary>
    public static string[] Grams(System.Collections.Generic.IEnumerable<string> words) => words.SelectMany(w => Enumerable.Range(0, Math.Max(0, w.Length - 1)).Select(i => w.Substring(i, 2))).Distinct().ToArray();
    public static bool Matches(string value, string query)
    {
        var key = Key(value);
        var words = Words(query);
        // Every query word must occur inside the value's key. A query without words, such as "--",
        // matches only when it is blank.
        return words.Length == 0 ? string.IsNullOrWhiteSpace(query) : words.All(word => key.Contains(word, StringComparison.Ordinal));
    }
    public static long? Number(string query)
    {
        // Spaces are removed after normalization, so "٠٠١٢ ٣" becomes "00123" and parses to 123.
        // Zero, signs or values overflowing long return null.
        var digits = Key(query).Replace(" ", "");
        // Leading zeros are not a different player number; only the canonical numerical value belongs to the index.
        return digits.Length > 0 && digits.All(c => c is >= '0' and <= '9') && long.TryParse(digits, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var number) && number > 0 ? number : null;
    }
}
