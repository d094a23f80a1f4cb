namespace Alsatix.Contracts;

/// <summary>
/// Shared backgammon rule identifiers, kept separately from the server's play
/// engine so both sides name the table a match is on the same way.
/// </summary>
public static class BackgammonRules
{
    public const string Version = "backgammon-standard-v1";

    /// <summary>
    /// المحبوسة — Mahbusa, the rule family in which a hit checker is locked
    /// (see <see cref="Locks"/>) and the opening counts are stacks.
    /// </summary>
    public const string MahbusaVersion = "backgammon-mahbusa-v1";

    /// <summary>
    /// Tawla 31 — stacked starts, and no naked solo-owned blots
    /// (see <see cref="Blocks"/>).
    /// </summary>
    public const string ThirtyOneVersion = "backgammon-31-v1";

    public static readonly string[] AllVersions =
    [
        Version,
        MahbusaVersion,
        ThirtyOneVersion,
    ];

    /// <summary>
    /// Whether this client understands a version at all.
    /// </summary>
    public static bool Supports(string version) =>
        version == Version || version == MahbusaVersion || version == ThirtyOneVersion;

    /// <summary>True when the versioned rules lock a hit checker in home.</summary>
    public static bool Locks(string version) => version == MahbusaVersion;

    /// <summary>True when the versioned rules forbid naked solo-owned blots.</summary>
    public static bool Blocks(string version) => version == ThirtyOneVersion;

    /// <summary>True when exact opening counts are stacks, not empty mystery points.</summary>
    public static bool StacksStart(string version) =>
        version == MahbusaVersion || version == ThirtyOneVersion;

    /// <summary>The versioned rule family's own name.</summary>
    public static string Name(string version) => version switch
    {
        MahbusaVersion => "المحبوسة",
        ThirtyOneVersion => "طاولة 31",
        _ => "الطاولة",
    };
}

/// <summary>
/// A single checker step from one point to another. Die is the die value
/// that drove the step.
/// </summary>
public sealed record BackgammonMove(int From, int To, int Die);

/// <summary>
/// A match action.
/// </summary>
public sealed record BackgammonAction(
    BackgammonActionKind Kind,
    BackgammonMove? Move = null,
    [property: System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    int? GoldenDie = null);

public sealed record BackgammonPlayerView(
    Guid ParticipantId,
    int SeatIndex,
    bool IsBot,
    bool Ready,
    bool Withdrawn,
    string? DisplayName = null,
    string? CountryCode = null,
    TournamentTitle? Champion = null)
{
    /// <summary>Derived on the client, never serialized by the server.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string? Label => PlayerIdentity.Label(DisplayName, CountryCode);
}
