/*
 * Defines the rule-version identifiers and fixed game constants for online Mille Bornes, plus
 * small records for a play, a rejected play with its reason, an action and a card view.
 */
using System;

namespace Alsatix.Contracts;

public static class OnlineMilleBornesRules
{
    public const string Version = "mille-bornes-v1";
    public const string TeamsVersion = "mille-bornes-teams-v1";

    public const string Current = Version;
    public const int TargetDistance = 1000;
    public const int ReactionSeconds = 15;

    /// <summary>
    /// Only exact, case-sensitive matches of the two identifiers return true, so null or any other
    /// spelling is unsupported.
    /// </summary>
    public static bool Supports(string version)
    {
        return version == Version || version == TeamsVersion;
    }

    public static bool IsTeams(string version)
    {
        return version == TeamsVersion;
    }
}

/// <summary>
/// A null TargetPlayer means the play names no target.
/// </summary>
public sealed record MilleBornesPlay(int CardId, int? TargetPlayer = null);

public sealed record MilleBornesRejectedPlay(MilleBornesPlay Play, string Reason);

public sealed record MilleBornesAction(
    MilleBornesActionKind Kind,
    MilleBornesPlay? Play = null);

public sealed record MilleBornesCardView(
    int Id,
    MilleBornesCardKind Kind,
    int Distance = 0);
