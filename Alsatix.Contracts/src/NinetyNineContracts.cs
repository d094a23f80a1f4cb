using System;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// Immutable engine payload describing one seat.
/// </summary>
public sealed record NinetyNinePlayerView(
	Guid ParticipantId,
	int SeatIndex,
	bool IsBot,
	bool Ready,
	bool Withdrawn,
	int Lives = 10,
	bool Eliminated = false,
	int HandCount = 0,
	string? DisplayName = null,
	string? CountryCode = null,
	TournamentTitle? Champion = null)
{
	/// <summary>Display label built from name and country; not serialized.</summary>
	[JsonIgnore]
	public string Label => PlayerIdentity.Label(DisplayName, CountryCode);
}

public sealed record NinetyNineCardView(
	int Id,
	int Rank,
	string Suit);

/// <summary>
/// One entry in the rolling action log.
/// </summary>
public sealed record NinetyNineLastActionView(
	long Sequence,
	string Kind,
	int Player,
	NinetyNinePlay? Play = null,
	int Before = 0,
	int After = 0,
	int[]? Losses = null,
	bool RoundEnded = false,
	int Round = 1);

public sealed record NinetyNineAction(
	NinetyNineActionKind Kind,
	NinetyNinePlay? Play = null);
