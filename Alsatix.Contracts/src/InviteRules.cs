/*
 * Holds the invite-a-friend campaign constants and converts between a referral code and a share
 * link. FromReferrer splits store referrer text on '&' into key=value pairs and unescapes each
 * side. It passes the value of the matching key to TryParseCode, which normalizes the digits and
 * accepts only a positive long.
 */
using System.Globalization;
using System.Text;

namespace Alsatix.Contracts;

/// <summary>Invite-a-friend campaign constants.</summary>
public static class InviteRules
{
    /// <summary>Matches the friend must play before the inviter gets the reward.</summary>
    public const int MatchesRequired = 3;

    /// <summary>How new the friend's account must be.</summary>
    public static readonly TimeSpan NewAccountWindow = TimeSpan.FromDays(7);

    /// <summary>How long the friend has to qualify.</summary>
    public static readonly TimeSpan QualifyWindow = TimeSpan.FromDays(30);

    public const long RewardGold = 3000;
    public const long RewardDiamonds = 10;

    /// <summary>Monthly cap on invite rewards.</summary>
    public const int MonthlyRewards = 20;

    /// <summary>
    /// A new reward object is built on every read, so callers never share one list.
    /// </summary>
    public static GrowthReward Reward => new([
        new CurrencyAmount("gold", RewardGold),
        new CurrencyAmount("diamonds", RewardDiamonds),
    ], []);

    /// <summary>Shared link; the code is appended as a path segment.</summary>
    public const string LinkBase = "https://game.example/invite/";

    /// <summary>Referrer key whose value is the code.</summary>
    public const string ReferrerKey = "ryvo_invite";

    /// <summary>
    /// Invariant culture keeps the digits ASCII whatever the thread culture.
    /// </summary>
    public static string Link(long code)
        => LinkBase + code.ToString(CultureInfo.InvariantCulture);

    /// <summary>Code from the referrer text the store produced; null when absent or
    /// invalid. Accepts <c>ryvo_invite=</c>, optionally percent-encoded.</summary>
    public static string? FromReferrer(string? referrer)
    {
        // Blank text or text over 1024 characters is rejected before any splitting or unescaping.
        if (string.IsNullOrWhiteSpace(referrer) || referrer.Length > 1024) return null;

        // When no '=' appears, the whole text is unescaped first, so ryvo_invite%3D42 becomes
        // ryvo_invite=42 before splitting.
        foreach (var pair in (referrer.Contains('=') ? referrer : Uri.UnescapeDataString(referrer))
            .Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = pair.Split('=', 2);
            // Keys are trimmed but values are not, since TryParseCode skips whitespace itself; the
            // first matching pair whose value parses wins.
            if (parts.Length is 2 && Uri.UnescapeDataString(parts[0]).Trim() == ReferrerKey
                && TryParseCode(Uri.UnescapeDataString(parts[1]), out var code))
                return code.ToString(CultureInfo.InvariantCulture);
        }
        return null;
    }

    /// <summary>Parses a bare code, ignoring whitespace and accepting Arabic-Indic digits.
    /// False for zero, huge, or malformed input.</summary>
    public static bool TryParseCode(string? input, out long code)
    {
        code = 0;
        // The 40-character cap bounds the work done on input padded with whitespace.
        if (input is null || input.Length > 40) return false;

        var digits = new StringBuilder(18);
        foreach (var c in input)
        {
            if (char.IsWhiteSpace(c)) continue;
            var digit = c is >= '0' and <= '9' ? c - '0'
                : c is >= '\u0660' and <= '\u0669' ? c - '\u0660' // Arabic-Indic
                : c is >= '\u06f0' and <= '\u06f9' ? c - '\u06f0' // Eastern Arabic-Indic (Persian/Urdu)
                : -1;
            // Leading zeros count toward the 18 kept digits, so every accepted string fits a long.
            if (digit < 0 || digits.Length == 18) return false; // 9.2e18 fits 19 digits
            digits.Append((char)('0' + digit));
        }

        // All-whitespace input fails, and so does zero: "007" gives 7, but "000" returns false.
        return digits.Length > 0
            && long.TryParse(digits.ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out code)
            && code > 0;
    }
}

/// <summary>An invited friend as seen from the inviter's invite screen.</summary>
/// <param name="PlayerId">Backend player id.</param>
/// <param name="State">The friend's invite state.</param>
public sealed record InviteFriendView(Guid PlayerId, string DisplayName, string AvatarId,
    DateTimeOffset JoinedAt, DateTimeOffset ExpiresAt, int Matches, string State);
