/*
 * Immutable records for Farkle moves, actions, player views and the last action view, serialized
 * with System.Text.Json; an action may carry a move and a golden die, and a player view derives a
 * display label.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// A validated scorable combination. Mask selects real physical dice, so two
/// distinct single-one dice are never a pair.
/// </summary>
public sealed record FarkleMove(FarkleMoveKind Kind, int Mask = 0);

/// <summary>
/// A null GoldenDie is left out of the written JSON, so actions without one carry no such field.
/// </summary>
public sealed record FarkleAction(
    FarkleActionKind Kind,
    FarkleMove? Play = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    int? GoldenDie = null);

public sealed record FarklePlayerView(
    Guid ParticipantId,
    int SeatIndex,
    bool IsBot,
    bool Ready,
    bool Withdrawn,
    int Points = 0,
    string? DisplayName = null,
    string? CountryCode = null,
    TournamentTitle? Champion = null)
{
    /// <summary>
    /// Computed on each read from DisplayName and CountryCode, and ignored by JSON so it is neither
    /// written nor read.
    /// </summary>
    [JsonIgnore]
    public string Label => PlayerIdentity.Label(DisplayName, CountryCode);
}

public sealed record FarkleLastActionView(
    long Sequence,
    string Kind,
    int Player,
    FarkleMove? Play = null,
    int[]? Rolled = null,
    int Points = 0,
    bool Farkled = false,
    bool HotDice = false,
    bool Golden = false);
