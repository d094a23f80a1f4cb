/*
 * Immutable records describing chess moves, actions, players and board pieces, with
 * System.Text.Json attributes shaping their serialized form.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>Requested move: from → to, with an optional promotion.</summary>
public sealed record ChessMoveIntent(string From, string To, string? Promotion = null);

/// <summary>
/// Move defaults to null, so an action can be built from its Kind alone.
/// </summary>
public sealed record ChessAction(ChessActionKind Kind, ChessMoveIntent? Move = null);

public sealed record ChessPlayerView(
    Guid ParticipantId,
    string Side,
    bool Ready,
    string? DisplayName = null,
    bool IsBot = false,
    string? CountryCode = null,
    TournamentTitle? Champion = null)
{
    /// <summary>
    /// Label is computed from DisplayName and CountryCode on each read and left out of JSON, so
    /// only those two fields are serialized.
    /// </summary>
    [JsonIgnore]
    public string? Label => PlayerIdentity.Label(DisplayName, CountryCode);
}

public sealed record ChessPieceView(string Square, string Side, string Kind);

public sealed record ChessCapturedPieceView(string Side, string Kind, int Count);

/// <summary>Immutable record of an applied ply.</summary>
public sealed record ChessPlyView(
    ChessMoveIntent Move,
    string Side,
    string Piece,
    string? Captured,
    bool IsCastling,
    bool IsEnPassant);
