namespace Alsatix.Contracts;

/// <summary>The server-authenticated operator.</summary>
public sealed record OperatorIdentity(string Id, string Name);

/// <summary>An operator action on a match.</summary>
public sealed record OperatorAction(
    Guid RequestId,
    string Reason,
    Guid? Target = null,
    string? Text = null,
    int Hours = 0);
