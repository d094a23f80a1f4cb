/*
 * Holds the shared limits, allowed values and gift list for councils, along with helpers that map
 * a mode to its seat count and display label, check whether a client build supports seat invites,
 * and validate chat text. The records after the class carry governance settings, audit entries,
 * paged member lists and voice tickets.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

// A newer snapshot format must not be shown to an old client until its layout ships.
public static class CouncilCatalog
{
    public const string LayoutHeader = "X-Alsatix-Council-Layout";
    public const string LayoutVersion = "2";
    public const int SeatCount = 10;
    public const int MaximumSeats = 15;
    public const int Capacity = 100;
    public const int MessageLength = 1_000;
    public const int QuoteLength = 140;
    public const int InviteSeconds = 60;
    /// <summary>
    /// Derived from InviteSeconds, so the quiet period is 60 × 2 = 120 seconds and changes with it.
    /// </summary>
    public const int InviteQuietSeconds = InviteSeconds * 2;
    public const int InvitesPerMinute = 10;
    public const int RequestQuietSeconds = 60;
    public const int SeatInvitesFromBuild = 39;
    public const int SeatInvitesFromWindowsBuild = 42;
    public const int MaximumMembershipFee = 2_000;
    public const int PresenceLeaseSeconds = 120;
    public static readonly string[] Modes = ["chat5", "broadcast5", "chat7", "chat10", "team10", "broadcast11", "chat15"];
    public static readonly string[] Countries = ["IQ", "SA", "KW", "EG", "DZ", "LY", "AE", "JO", "LB", "MA", "TN", "SY", "YE", "OM", "BH", "QA", "SD", "PS"];
    public static readonly string[] Themes = ["moon", "garden", "ocean"];
    public static readonly CouncilGift[] Gifts =
    [
        new("rose", "وردة", "council_rose", "gold", 200, 200, "classic", true),
        new("heart", "قلب", "council_heart", "gold", 400, 400, "classic", true),
        new("crown", "تاج", "council_crown", "diamonds", 10, 1_000, "classic", true),
        new("castle", "قصر", "council_castle", "diamonds", 50, 5_000, "classic", true)
    ];

    /// <summary>
    /// "chat10", "team10" and any unknown string fall through to SeatCount, so they get 10 seats.
    /// "chat15" resolves through MaximumSeats to 15.
    /// </summary>
    public static int SeatsFor(string mode) => mode switch
    {
        "chat5" or "broadcast5" => 5,
        "chat7" => 7,
        "broadcast11" => 11,
        "chat15" => MaximumSeats,
        _ => SeatCount
    };

    /// <summary>
    /// "chat10", "broadcast11"'s siblings not listed here and any unknown mode all fall to the
    /// ten-mic chat label.
    /// </summary>
    public static string ModeName(string mode) => mode switch
    {
        "chat5" => "دردشة · 5 مايكات",
        "chat7" => "دردشة · 7 مايكات",
        "broadcast5" => "بث · 5 مايكات",
        "team10" => "فريق · 10 مايكات",
        "broadcast11" => "بث · 11 مايكًا",
        "chat15" => "دردشة · 15 مايكًا",
        _ => "دردشة · 10 مايكات"
    };

    /// <summary>
    /// A null build always yields false, and so does any platform other than "windows" or
    /// "android". Windows needs build 42 or later and Android needs 39 or later, so build 40 passes
    /// on Android but fails on Windows.
    /// </summary>
    public static bool SupportsSeatInvites(string platform, int? build)
        => build is { } version && (platform == "windows" ? version >= SeatInvitesFromWindowsBuild
                                        : platform == "android" && version >= SeatInvitesFromBuild);

    // Length counts characters, not UTF-8 bytes. Line feeds are allowed; other control
    // characters and bidirectional overrides/isolates are rejected.
    public static bool ValidMessage(string? text)
        => !string.IsNullOrWhiteSpace(text) &&
           text.Length <= MessageLength &&
           !text.Any(c => char.IsControl(c) && c is not '\n') &&
           !text.Any(c => c is >= '\u202A' and <= '\u202E' or >= '\u2066' and <= '\u2069');
}

/// <summary>
/// The defaults describe a persistent ten-seat chat where mic access needs approval. Welcome is
/// left out of the JSON when it is null.
/// </summary>
public sealed record CouncilGovernance(
    string Mode = "chat10",
    string ChatAccess = "everyone",
    string MicAccess = "approval",
    string[]? BlockedWords = null,
    CouncilPermission ModeratorPermissions = CouncilPermission.Seats | CouncilPermission.Mute | CouncilPermission.Ban,
    int AutoRemoveDays = 0,
    bool AllowGifts = true,
    bool GiftEffects = true,
    bool EyeComfort = false,
    bool Pinned = false,
    bool Persistent = true,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Welcome = null);

public sealed record CouncilAudit(long Sequence, string Actor, string Action, string Target, DateTimeOffset At);

public sealed record CouncilPeoplePage(CouncilMember[] Members, Guid? Next);

public sealed record CouncilVoiceTicket(string Url, string Token, bool CanSpeak);
