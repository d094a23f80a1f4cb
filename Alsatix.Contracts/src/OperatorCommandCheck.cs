namespace Alsatix.Contracts;

/// <summary>指令账本里的一条考察记录。</summary>
public sealed record OperatorCommandCheck(
    Guid MatchId,
    string Outcome,
    string Code,
    DateTimeOffset CreatedAt);
