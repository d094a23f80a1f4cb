/*
 * Lists the four action kinds of a Splendor match.
 */
namespace Alsatix.Contracts;

public enum SplendorActionKind
{
    Ready,
    Decline,
    Play,
    Resign
}
