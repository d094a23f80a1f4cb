/*
 * Names the backgammon table actions, with Roll and Move sent separately.
 */
namespace Alsatix.Contracts;
public enum BackgammonActionKind { Ready, Decline, Roll, Move, Resign }
