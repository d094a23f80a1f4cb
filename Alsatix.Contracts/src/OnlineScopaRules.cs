using System;

namespace Alsatix.Contracts;

/// <summary>Shared online Scopa rules and team arithmetic.</summary>
public static class OnlineScopaRules
{
    public const string Version = "scopa-v1";
    public const string FifteenVersion = "scopa-fifteen-v1";
    public const int Fifteen = 15;
    public const int DeckSize = 40;
    public const int SevenOfDiamonds = 16;
    public const int TargetPoints = 11;
    public const int MinimumLead = 2;
    public const int NextRoundDelaySeconds = 12;

    /// <summary>Whether this is one of this family's variants.</summary>
    public static bool Supports(string? version) => version == Version || version == FifteenVersion;

    /// <summary>Whether this is the fifteen-card variant.</summary>
    public static bool IsFifteen(string? version) => version == FifteenVersion;

    /// <summary>Whether this table plays partners (the four-player table).</summary>
    public static bool TeamPlay(int players) => players == 4;

    /// <summary>How many sides the table is played in: two partnerships or one per player.</summary>
    public static int Sides(int players) => TeamPlay(players) ? 2 : players;

    /// <summary>Which side a settled seat scores for: partnerships sit opposite and alternate.</summary>
    public static int Side(int seat, int players) => TeamPlay(players) ? seat % 2 : seat;
}
