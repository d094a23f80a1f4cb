/*
 * Immutable record describing a ludo team action, identified by a Kind string, with optional team,
 * code and search settings.
 */
namespace Alsatix.Client;

public sealed record LudoTeamIntent(
    string Kind,
    Guid? TeamId = null,
    string? Code = null,
    Guid? SearchId = null,
    bool AllowBots = false,
    string RulesVersion = "ludo-classic-teams-v1",
    string? TimeControl = null)
{
    /// <summary>
    /// The record does not check Kind against these values.
    /// </summary>
    public const string CreateKind = "create";
    public const string JoinKind = "join";
    public const string StartKind = "start";
    public const string CancelKind = "cancel";
}
