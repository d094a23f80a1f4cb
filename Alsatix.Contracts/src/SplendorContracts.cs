/*
 * Immutable records describing a Splendor match as one viewer, identified by ViewerId, sees it:
 * turn and round state, players, bank, market, nobles, reserved cards, legal moves and recent
 * actions.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record SplendorView(
    Guid MatchId,
    string RulesVersion,
    string Status,
    Guid ViewerId,
    int PlayerCount,
    int CurrentPlayer,
    Guid? TurnPlayerId,
    int FirstPlayer,
    int Round,
    bool FinalRound,
    string Phase,
    int? Winner,
    IReadOnlyList<Guid> WinnerIds,
    IReadOnlyList<SplendorPlayerView> Players,
    int[] Bank,
    IReadOnlyList<SplendorCard> Market,
    int[] DeckCounts,
    IReadOnlyList<SplendorNoble> Nobles,
    IReadOnlyList<SplendorCard> Reserved,
    IReadOnlyList<SplendorMove> LegalPlays,
    SplendorLastActionView LastAction,
    IReadOnlyList<SplendorLastActionView> RecentActions,
    GameClock? Clock = null);

/// <summary>
/// Pairs a view with a long Version number; Clock on the view defaults to null when omitted.
/// </summary>
public sealed record SplendorSnapshot(long Version, SplendorView View);
