/*
 * Contract for asynchronously choosing a move from a position snapshot, with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Alsatix.Chess;

public interface IChessOpponent
{
    Task<ChessMove> ChooseAsync(
        ChessSearchPosition position,
        CancellationToken cancellationToken);
}
