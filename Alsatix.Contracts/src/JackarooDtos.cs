using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>One card as it is displayed: its id, rank and suit.</summary>
public sealed record JackarooCardView(int Id, int Rank, string Suit);

/// <summary>
/// One token as it is displayed: its owner, its number and its walk progress.
/// </summary>
public sealed record JackarooTokenView(int Id, int Player, int Number, int Progress);

/// <summary>A board shortcut from one square to another.</summary>
public sealed record JackarooShortcutView(int From, int To);

/// <summary>The last logged action, for the ticker line.</summary>
public sealed record JackarooLastActionView(
    long Sequence, string Kind, int Player,
    int? CardId = null, JackarooPlay? Play = null, int Captured = 0, bool Bonus = false, int? WinnerTeam = null)
{
    public const string KindExchange = "exchange";
}

/// <summary>One player seated at the table.</summary>
public sealed record JackarooPlayerView(
    Guid ParticipantId,
    int SeatIndex,
    bool IsBot,
    bool Ready,
    bool Withdrawn,
    int HandCount = 0,
    string? DisplayName = null,
    string? CountryCode = null,
    TournamentTitle? Champion = null)
{
    /// <summary>Pre-formatted name and country label; not serialized.</summary>
    [JsonIgnore]
    public string Label =>
        PlayerIdentity.Label(DisplayName, CountryCode);
}
