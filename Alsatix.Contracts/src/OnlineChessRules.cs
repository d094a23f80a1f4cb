/*
 * Names the single rules version string used for online chess, chess-standard-v1.
 */
namespace Alsatix.Contracts;

public static class OnlineChessRules
{
    public const string Version = "chess-standard-v1";
}
