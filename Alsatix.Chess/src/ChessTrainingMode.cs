/*
 * Three modes, with HumanWhite declared first and hence the default value.
 */
namespace Alsatix.Chess;

public enum ChessTrainingMode
{
    HumanWhite,
    HumanBlack,
    TwoPlayers
}
