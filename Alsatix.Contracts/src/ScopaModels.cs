/*
 * Immutable records carrying Scopa game data: a card play and the action wrapping it, per-side
 * round tallies, and one seat's player view, all compared by value.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record ScopaPlay(int CardId, long Capture = 0);

/// <summary>
/// Play defaults to null, so an action of any kind can be built without a play.
/// </summary>
public sealed record ScopaAction(ScopaActionKind Kind, ScopaPlay? Play = null);

public sealed record ScopaSideRound(
    int Side,
    int Cards,
    int Diamonds,
    int Sevens,
    bool SevenOfDiamonds,
    int Sweeps,
    int Points,
    int Total);

public sealed record ScopaRoundScore(
    int Round,
    IReadOnlyList<ScopaSideRound> Sides,
    int? CardsTo,
    int? DiamondsTo,
    int? SevensTo,
    int? SevenOfDiamondsTo);

public sealed record ScopaPlayerView(
    Guid ParticipantId,
    int SeatIndex,
    bool IsBot,
    bool Ready,
    bool Withdrawn,
    int Side = 0,
    int Points = 0,
    int Captured = 0,
    int Sweeps = 0,
    int HandCount = 0,
    bool NextRoundReady = false,
    string? DisplayName = null,
    string? CountryCode = null,
    TournamentTitle? Champion = null)
{
    /// <summary>
    /// Computed from DisplayName and CountryCode on each read; System.Text.Json skips it, so
    /// serialized views carry only those two fields.
    /// </summary>
    [JsonIgnore]
    public string? Label => PlayerIdentity.Label(DisplayName, CountryCode);
}
