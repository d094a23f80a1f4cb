namespace Alsatix.Contracts;

public sealed record ChessView(
    Guid MatchId,
    string RulesVersion,
    string Status,
    Guid ViewerId,
    string ViewerSide,
    string Turn,
    string Ending,
    string Winner,
    bool IsCheck,
    IReadOnlyList<ChessPlayerView> Players,
    IReadOnlyList<ChessPieceView> Board,
    IReadOnlyList<ChessMoveIntent> LegalMoves,
    bool CanClaimDraw,
    IReadOnlyList<ChessMoveIntent> DrawClaimMoves,
    Guid? DrawOfferedBy,
    ChessPlyView LastMove,
    /// <summary>Chess clock (belirlenmiş maçta). Varsayılanla eski çağrılar aynı kalır.</summary>
    GameClock? Clock = null,
    /// <summary>Her iki taraftan tahta durumundan türetilen maddi sayım.</summary>
    IReadOnlyList<ChessCapturedPieceView>? CapturedPieces = null);
