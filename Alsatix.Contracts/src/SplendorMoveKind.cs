/*
 * Kinds of Splendor move, including the follow-up Return and Noble steps.
 */
namespace Alsatix.Contracts;

public enum SplendorMoveKind
{
    Take,
    Reserve,
    Buy,
    Return,
    Noble,
    Pass
}
