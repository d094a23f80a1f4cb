/*
 * Maps each combination of target distance, team play and counter-flow to a rule-version string
 * and back, so a stored version string alone decides a match's target, teams, counter-flow,
 * reshuffling and two-hundred limit.
 */
namespace Alsatix.Contracts;

/// <summary>Identifies one deterministic online rule feature set; old matches keep their stored ID.</summary>
public static class OnlineMilleBornesRules
{
    public const string Version = Current;
    public const string TeamsVersion = "mille-bornes-teams-v1";
    public const string Current = "mille-bornes-v1";
    public const int TargetDistance = 1000;
    public const int ReactionSeconds = 15;

    public static readonly int[] Distances = [TargetDistance, TargetDistance * 2, TargetDistance * 5];
    /// <summary>
    /// Ten entries: both team settings times 2000 and 5000 with and without counter-flow, plus 1000
    /// with counter-flow; plain 1000 is left to Current and TeamsVersion.
    /// </summary>
    private static readonly Dictionary<string, (int Target, bool CounterFlow, bool Teams)> Options =
        (from teams in new[] { false, true } from target in Distances from counterFlow in new[] { false, true }
         where target != TargetDistance || counterFlow
         select (Version: For(target, counterFlow, teams), (target, counterFlow, teams))).ToDictionary(x => x.Version, x => x.Item2);
    public static IReadOnlyList<string> OptionVersions { get; } = Options.Keys.ToArray();

    /// <summary>
    /// For(2000, true, true) gives "mille-bornes-teams-2000-counterflow-v2", and a target outside
    /// Distances throws.
    /// </summary>
    public static string For(int target, bool counterFlow, bool teams) => !Distances.Contains(target)
        ? throw new ArgumentOutOfRangeException(nameof(target))
        : target == TargetDistance && !counterFlow
            ? teams ? TeamsVersion : Current
            : $"mille-bornes{(teams ? "-teams" : "")}-{target}{(counterFlow ? "-counterflow" : "")}-v2";

    public static bool IsOptioned(string? version) => version is not null && Options.ContainsKey(version);
    public static bool Supports(string? version) => version is Current or TeamsVersion || IsOptioned(version);
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so optioned IDs read their stored Teams flag.
    /// </summary>
    public static bool IsTeams(string? version) => version == TeamsVersion || IsOptioned(version) && Options[version!].Teams;
    /// <summary>
    /// Null, unknown IDs and the two plain IDs all fall back to 1000.
    /// </summary>
    public static int Target(string? version) => version is not null && Options.TryGetValue(version, out var rules) ? rules.Target : TargetDistance;
    public static bool CounterFlow(string? version) => version is not null && Options.TryGetValue(version, out var rules) && rules.CounterFlow;
    public static bool Reshuffles(string? version) => Target(version) > TargetDistance;
    /// <summary>
    /// Gives 2, 4 or 10 for targets 1000, 2000 or 5000.
    /// </summary>
    public static int TwoHundredLimit(string? version) => 2 * Target(version) / TargetDistance;
}
