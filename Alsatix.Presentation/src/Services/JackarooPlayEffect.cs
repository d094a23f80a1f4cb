namespace Alsatix.Presentation.Services;

using Alsatix.Contracts;

/// <summary>
/// Markers derived from an already-validated public play: the tokens involved
/// and the captured pieces.
/// </summary>
public sealed record JackarooPlayEffect(
    IReadOnlyList<JackarooTokenView> Tokens,
    IReadOnlyList<int> Captured);
