/*
 * Rewrites player names inside text into the form chosen for speech: the plain name, the play
 * colour or the country description. SpeechText builds a map from server phrases and every alias
 * of each player, then replaces aliases in a single regex pass that only matches whole tokens. In
 * colour mode, IsPlayerTitle decides whether a match is a title-like position, found by fixed
 * prefixes and suffixes; only there is the colour kept.
 */
using System.Text.RegularExpressions;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Applies server-provided spoken text to visible descriptions where legal.
/// </summary>
public static class TableSpeech
{
    /// <summary>
    /// Process-wide default for colour mode, used whenever a caller passes no usePlayerColours
    /// value.
    /// </summary>
    public static bool PreferPlayerColours { get; set; }

    public static string SpeechText(
        this ITableSpeech table,
        string text,
        bool includeCountry = false,
        bool? usePlayerColours = null)
    {
        if (string.IsNullOrEmpty(text)) return text;
        var replacements = new Dictionary<string, string>(StringComparer.Ordinal);
        var ordinaryNames = new Dictionary<string, string>(StringComparer.Ordinal);
        // Server phrases go in first, so TryAdd lets them win over a player alias with the same
        // key, except canonical names, which are overwritten below.
        foreach (var pair in table.SpeechPhrases) replacements.TryAdd(pair.Key, pair.Value);
        var players = table.TablePlayers.ToArray();
        var colours = usePlayerColours ?? PreferPlayerColours;
        // With includeCountry the description always wins; otherwise the play colour is used only
        // in colour mode and when it is not blank.
        string SpokenName(TablePlayerIdentity player)
        {
            if (!includeCountry)
                return colours && !string.IsNullOrWhiteSpace(player.PlayColour)
                    ? player.PlayColour
                    : player.Name;
            return player.Description;
        }
        foreach (var player in players)
        {
            var spoken = SpokenName(player);
            // When two players share an alias, TryAdd keeps the first player's entry.
            replacements.TryAdd(player.LegacyName, spoken);
            replacements.TryAdd(PlayerIdentity.Label(player.Name, player.CountryCode), spoken);
            ordinaryNames.TryAdd(player.LegacyName, player.Name);
            ordinaryNames.TryAdd(
                PlayerIdentity.Label(player.Name, player.CountryCode),
                player.Name);
        }
        // Canonical current names override deprecated aliases.
        foreach (var player in players)
        {
            replacements[player.Name] = SpokenName(player);
            ordinaryNames[player.Name] = player.Name;
        }
        // An alias that would speak differently for different players is ambiguous, so it falls
        // back to the ordinary name; ordinaryNames holds every alias key, so this lookup cannot
        // miss.
        if (colours && !includeCountry)
        {
            var aliases = players.SelectMany(player => new[]
            {
                (player.Name, player),
                (player.LegacyName, player),
                (PlayerIdentity.Label(player.Name, player.CountryCode), player)
            });
            foreach (var group in aliases.GroupBy(item => item.Item1))
                if (group.Select(item => SpokenName(item.player)).Distinct(StringComparer.Ordinal).Skip(1).Any())
                    replacements[group.Key] = ordinaryNames[group.Key];
        }
        if (replacements.Count == 0) return text;
        // Longer keys come first, so the alternation prefers a country label over the bare name
        // inside it; empty keys are dropped because they would match everywhere.
        var keys = replacements.Keys.Where(key => key.Length > 0).OrderByDescending(key => key.Length)
            .Select(Regex.Escape);
        // Letters, marks, digits, underscore and hyphen count as word characters, so a name inside
        // a longer word or a hyphenated token is left alone.
        const string boundaries = @"\p{L}\p{M}\p{N}_-";
        var pattern = $@"(?<![{boundaries}])(?:{string.Join('|', keys)})(?![{boundaries}])";
        // The one-second timeout makes Regex.Replace throw RegexMatchTimeoutException instead of
        // running on.
        return Regex.Replace(text, pattern, match =>
        {
            var spoken = replacements[match.Value];
            // In colour mode a colour survives only where the name stands as a title; everywhere
            // else the ordinary name is put back.
            return colours
                && !includeCountry
                && ordinaryNames.TryGetValue(match.Value, out var ordinary)
                && spoken != ordinary
                && !IsPlayerTitle(text, match.Index, match.Length)
                    ? ordinary
                    : spoken;
        }, RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
    }

    private static readonly string[] PlayerPrefixes =
    [
        L.Speech_PlayerPrefix, L.Speech_YouPrefix, "Du:", "You:", "TÚ:", "Tu:", "VOCÊ:", "你：", "comp:"
    ];

    private static readonly string[] PlayerSuffixes =
    [
        L.Speech_WinnerSuffix, $" {L.Speech_PlayerPrefix}", " meldet:", "'s turn", " ist dran", " is up",
        " joue", "の番です", "님의 차례", " تور دې بل، مشر", " foi expulso",
        " ya no está jugando ahora", " 님이 게임에서 퇴장함", " 日麻の席を抜けました"
    ];

    /// <summary>
    /// A match counts as a title when it is the whole text, is preceded by a listed prefix, or is
    /// followed by the winner suffix or a listed suffix; all comparisons are ordinal.
    /// </summary>
    private static bool IsPlayerTitle(string text, int index, int length)
    {
        if (index == 0 && length == text.Length) return true;
        var prefix = text.AsSpan(0, index);
        var suffix = text.AsSpan(index + length);
        if (suffix.StartsWith(L.Speech_WinnerSuffix.AsSpan())) return true;
        foreach (var value in PlayerPrefixes)
            if (prefix.EndsWith(value.AsSpan(), StringComparison.Ordinal)) return true;
        foreach (var value in PlayerSuffixes)
            if (suffix.StartsWith(value.AsSpan(), StringComparison.Ordinal)) return true;
        return false;
    }

}
