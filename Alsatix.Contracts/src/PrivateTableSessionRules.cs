/*
 * Timing and version constants for private table sessions; counted in seconds, WaitSeconds 600 is
 * ten minutes and PauseSeconds 180 is three.
 */
namespace Alsatix.Contracts;

public static class PrivateTableSessionRules
{
    public const string Header = "X-Lanromex-PrivateSession";
    public const string ProtocolVersion = "1";
    public const string RulesVersion = "private-session-v1";
    public const int WaitSeconds = 600;
    public const int BotAfterSeconds = 60;
    public const int PauseSeconds = 180;
    public const int PauseRequestSeconds = 30;
    public const int PauseLimit = 2;
}
