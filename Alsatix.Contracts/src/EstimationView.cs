using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

// Estimation contracts. The trick cards are NinetyNineCardView cards.

// A card played to the current trick, with the seat that played it.
public sealed record EstimationTrickCard(int Seat, NinetyNineCardView Card);

// One player's result for a round.
public sealed record EstimationSeatRound(
    int Seat, int Estimate, int Tricks, int Points, int Total, bool Caller);

// Outcome of one round.
public sealed record EstimationRoundScore(
    int Round,
    int Caller,
    int CallTricks,
    int Trump,
    IReadOnlyList<EstimationSeatRound> Seats);

// Estimation's own view of a player.
public sealed record EstimationPlayerView(
    Guid ParticipantId,
    int SeatIndex,
    bool IsBot,
    bool Ready,
    bool Withdrawn,
    int Score = 0,
    int Estimate = -1,
    int Tricks = 0,
    int HandCount = 0,
    bool Passed = false,
    bool NextRoundReady = false,
    string DisplayName = null,
    string CountryCode = null,
    TournamentTitle Champion = null)
{
    [JsonIgnore]
    public string Label => PlayerIdentity.Label(DisplayName, CountryCode);
}
