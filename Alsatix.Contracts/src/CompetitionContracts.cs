namespace Alsatix.Contracts;

/// <summary>Replacement definition and the authorized client's observed revision.</summary>
public sealed record TournamentEdit(Guid RequestId, long ExpectedVersion, TournamentDefinition Definition);

/// <summary>Optimistically versioned tournament control, including authored timing and forfeits.</summary>
public sealed record TournamentAction(
    Guid RequestId, long ExpectedVersion, string Action, string Reason,
    DateTimeOffset? At = null, int? Round = null, Guid? FixtureId = null, bool ExtendRegistration = false);

/// <summary>Declares both client generation and whether this client has scheduling management/member support.</summary>
public sealed record TournamentRegistration(
    long ExpectedVersion, int RulesGeneration = 1,
    bool SupportsScheduling = false);

/// <summary>List row with authenticated membership state.</summary>
public sealed record TournamentSummary(
    Guid Id, long Version, string Name, string RulesVersion, string Status,
    DateTimeOffset StartsAt, int Registered, int Capacity, bool Joined,
    TournamentProgress? Progress = null);
