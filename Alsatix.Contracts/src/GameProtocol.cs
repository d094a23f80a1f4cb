/*
 * Declares immutable records describing a viewer's view of a Scopa match, its recent actions, and
 * a versioned snapshot wrapping that view.
 */
using System;
using System.Collections.Generic;

namespace Alsatix.Contracts;

/// <summary>
/// Only sequence, kind and player are required; Round defaults to 1 and LeftoverSide stays null
/// unless given.
/// </summary>
public sealed record ScopaLastActionView(
    long Sequence, string Kind, int Player,
    ScopaPlay? Play = null, bool Sweep = false,
    bool RoundEnded = false, int Round = 1,
    long Leftover = 0,
    int? LeftoverSide = null);

/// <summary>
/// TurnPlayerId, Winner, LastRound and NextRoundAtUnixMs may be null; Clock is null when omitted.
/// </summary>
public sealed record ScopaView(
    Guid MatchId, string RulesVersion, string Status, Guid ViewerId,
    int PlayerCount, int CurrentPlayer, Guid? TurnPlayerId, bool TeamPlay,
    int Round, int DeckCount, int? Winner,
    IReadOnlyList<Guid> WinnerIds,
    IReadOnlyList<ScopaPlayerView> Players,
    IReadOnlyList<NinetyNineCardView> Table,
    IReadOnlyList<NinetyNineCardView> Hand,
    IReadOnlyList<ScopaPlay> LegalPlays,
    ScopaRoundScore? LastRound,
    long? NextRoundAtUnixMs,
    ScopaLastActionView? LastAction,
    IReadOnlyList<ScopaLastActionView> RecentActions,
    GameClock? Clock = null);

/// <summary>
/// Pairs a view with a Version number.
/// </summary>
public sealed record ScopaSnapshot(long Version, ScopaView View);
