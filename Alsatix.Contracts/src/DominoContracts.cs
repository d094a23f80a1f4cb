using System;

namespace Alsatix.Contracts;

/// <summary>One double-six tile (28 in the set). Id 0-27; pips = A + B (0-12).</summary>
public sealed record DominoTile(int Id, int A, int B)
{
    public int Pips => A + B;
}

/// <summary>A tile laid on the board. Left/Right are the values at the chain's outer ends.</summary>
public sealed record PlacedDomino(
    int TileId,
    int Left,
    int Right,
    DominoEnd? Arm = null,
    bool IsSpinner = false);

/// <summary>A player action: play a tile, or pass the turn.</summary>
public sealed record DominoAction(
    DominoActionKind Kind,
    int? TileId = null,
    DominoEnd End = DominoEnd.Right);

/// <summary>
/// What a client may see -- every play is public, so there is no hand content here
/// (only a count).
/// </summary>
public sealed record DominoPlayerView(
    Guid ParticipantId,
    int SeatIndex,
    bool IsBot,
    int Score,
    bool Eliminated,
    int HandCount,
    bool Ready,
    bool WantsToEnd,
    string? DisplayName = null,
    bool HasWithdrawn = false,
    string? CountryCode = null,
    TournamentTitle? Champion = null)
{
    /// <summary>Display label built from the name and country code.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string Label => PlayerIdentity.Label(DisplayName, CountryCode);
}

/// <summary>One player's scoring line for a concluded round.</summary>
public sealed record DominoRoundStanding(
    Guid ParticipantId,
    int HandPips,
    int AddedScore,
    int TotalScore,
    bool Eliminated);
