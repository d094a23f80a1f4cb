/*
 * Holds the constants that clients and servers of a private table must agree on: a header name,
 * protocol and rules version strings, and timing limits.
 */
namespace Alsatix.Contracts;

/// <summary>Protocol constants shared by private-table capable non-Chess clients and servers.</summary>
public static class PrivateTableSessionRules
{
    public const string Header = "X-Lanromex-PrivateSession";
    public const string ProtocolVersion = "1";
    public const string RulesVersion = "private-session-v1";
    /// <summary>
    /// WaitSeconds of 600 is ten minutes and PauseSeconds of 180 is three; PauseLimit is the one
    /// value without a Seconds suffix.
    /// </summary>
    public const int WaitSeconds = 600, BotAfterSeconds = 60, PauseSeconds = 180, PauseRequestSeconds = 30, PauseLimit = 2;
}
