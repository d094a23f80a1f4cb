/*
 * Builds text for captured pieces and the material balance between the two sides, and turns one
 * chess ply and its result into an ordered list of sound steps. The balance comes from the pieces
 * on the board, while the capture lists come from the capture views, so the two are worked out
 * separately. ChessSoundPlan gives each step a millisecond value, which becomes the pause after
 * that step when a ConfirmedSoundSequence plays the list.
 */
using Alsatix.Chess;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Pieces captured by one side and its material advantage.</summary>
public sealed partial record ChessMaterialSide(ChessSide Side, IReadOnlyList<ChessCaptureGroup> Captured, int Advantage, bool CapturesKnown)
{
    public string CaptureText => CapturesKnown
        ? Captured.Count == 0 ? L.ChessMaterial_NoCaptures
            : $"{L.ChessMaterial_Captured}{string.Join(L.Common_ListSeparator, Captured.Select(GroupText))}"
        : L.ChessMaterial_Unknown;

    public string Description => CaptureText + (Advantage > 0 ? L.ChessMaterial_Advantage(Advantage) : string.Empty);
}

public sealed record ChessMaterialSummary(ChessMaterialSide White, ChessMaterialSide Black)
{
    public ChessMaterialSide For(ChessSide side)
        => side == ChessSide.White ? White : Black;

    /// <summary>
    /// Both advantages come from the same signed difference, so at most one of them is positive.
    /// </summary>
    public string Description => L.ChessMaterial_Summary(White.CaptureText, Black.CaptureText)
        + (White.Advantage > 0 ? L.ChessMaterial_WhiteAhead(White.Advantage)
            : Black.Advantage > 0 ? L.ChessMaterial_BlackAhead(Black.Advantage) : L.ChessMaterial_Equal);

    /// <summary>
    /// The empty capture list counts as known, so this reads as no captures, not as unknown.
    /// </summary>
    public static ChessMaterialSummary Empty { get; } = Create([], []);
    public static ChessMaterialSummary Create(IEnumerable<ChessPiece> board,
        IReadOnlyList<ChessCapturedPieceView> captures)
    {
        // White pieces count as positive and black as negative; for example, a white queen and
        // pawn (10) against a black rook (5) gives 5.
        var difference = board.Sum(static piece => (piece.Side == ChessSide.White ? 1 : -1) * Value(piece.Kind));
        return new ChessMaterialSummary(Summarize(ChessSide.White), Summarize(ChessSide.Black));
        ChessMaterialSide Summarize(ChessSide side)
        {
            // A side's captured pieces are the views whose Side string names the opposite colour,
            // and zero counts are dropped.
            var views = (captures ?? []).Where(item => item.Side == ChessSides.Opposite(side).ToString() && item.Count > 0);
            // Kind strings that don't parse are dropped, and so are kings.
            var parsed = views.Select(static item => (Known: Enum.TryParse(item.Kind, out ChessPieceKind kind), Kind: kind, item.Count))
                .Where(static piece => piece.Known && piece.Kind != ChessPieceKind.King);
            // Repeated kinds are merged by summing their counts and are ordered by enum value.
            var groups = parsed.GroupBy(static piece => piece.Kind).OrderBy(static group => group.Key)
                .Select(static group => new ChessCaptureGroup(group.Key, group.Sum(static piece => piece.Count))).ToArray();
            // Only the side that is ahead gets a positive advantage: with a difference of 9, White
            // gets 9 and Black gets Max(0, -9) = 0. A null capture list marks the captures as
            // unknown.
            return new ChessMaterialSide(side, groups, Math.Max(0, side == ChessSide.White ? difference : -difference),
                captures != null);
        }
    }
    public static int Value(ChessPieceKind kind) => kind switch {
        ChessPieceKind.Pawn => 1, ChessPieceKind.Knight or ChessPieceKind.Bishop => 3,
        ChessPieceKind.Rook => 5, ChessPieceKind.Queen => 9, _ => 0 };
    public static string Name(ChessPieceKind kind) => kind switch {
        ChessPieceKind.Pawn => L.ChessMaterial_Pawn, ChessPieceKind.Knight => L.ChessMaterial_Knight,
        ChessPieceKind.Bishop => L.ChessMaterial_Bishop, ChessPieceKind.Rook => L.ChessMaterial_Rook,
        ChessPieceKind.Queen => L.ChessMaterial_Queen, _ => L.ChessMaterial_King };
}

public static class ChessSoundPlan
{
    public static IReadOnlyList<GameSoundStep> Create(ChessPly? move, bool check, ChessOutcome? result,
        ChessSide? listener, bool drawOffer = false)
    {
        var steps = new List<GameSoundStep>();
        if (move is not null)
        {
            // Castling takes priority over capture, and en passant counts as a capture even though
            // Captured is null.
            steps.Add(move.IsCastling ? new(GameSound.ChessCastle, 1430)
                : move.Captured is not null || move.IsEnPassant ? new(GameSound.ChessCapture, 710)
                : new(GameSound.ChessMove, 270));
            if (move.Move.Promotion is not null) steps.Add(new(GameSound.ChessPromote, 1310));
            // The check sound is left out when the move ends the game.
            if (check && result?.IsFinished != true) steps.Add(new(GameSound.ChessCheck, 1520));
        }
        // When there is a winner, a null listener gets the neutral finish cue; otherwise the
        // listener hears win or lose. A game with no winner gets the draw step, and a draw offer
        // sounds only if the game is not finished.
        if (result?.IsFinished == true)
            steps.Add(result.Winner is { } winner
                ? listener is null ? new GameSoundStep(GameSound.CueFinish, 1700)
                : listener == winner ? new GameSoundStep(GameSound.ChessWin, 3340)
                    : new GameSoundStep(GameSound.ChessDrawLose, 3740)
                : BoardSoundCatalog.Step(GameSound.CueDraw));
        else if (drawOffer) steps.Add(new(GameSound.ChessDrawOffer, 1750));
        return steps;
    }
}
