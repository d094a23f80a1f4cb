/*
 * Declares immutable records that carry a tournament's settings as plain data, with the definition
 * optionally nesting a schedule policy and a repeat rule.
 */
namespace Alsatix.Contracts;

/// <summary>
/// RoundStarts defaults to null despite its non-nullable type, so it can arrive null.
/// </summary>
public sealed record TournamentDefinition(
    string Name,
    string Description,
    string RulesVersion,
    string TimeControl,
    int Capacity,
    int MinimumPlayers,
    int MinimumLevel,
    DateTimeOffset RegistrationOpens,
    DateTimeOffset RegistrationCloses,
    DateTimeOffset StartsAt,
    int AttendanceMinutes,
    int RoundBreakMinutes,
    bool BronzeMatch,
    bool ReviewResults,
    TournamentPrize[] Prizes,
    DateTimeOffset[] RoundStarts = default!,
    int DrawRetries = 2,
    TournamentSchedule? Schedule = null,
    TournamentRepeat? Repeat = null);

/// <summary>
/// Every parameter except MaxConcurrentMatches must be passed.
/// </summary>
public sealed record TournamentSchedule(
    string Mode,
    int TargetPlayers,
    int CheckInMinutes,
    int WaitlistCapacity,
    string ShortfallAction,
    int ExtensionMinutes,
    int MaxExtensions,
    DateTimeOffset Deadline,
    int MaxConcurrentMatches = 32);

/// <summary>
/// Nothing here checks the format of Every or the range of Count.
/// </summary>
public sealed record TournamentRepeat(
    string Every,
    int Count);
