namespace Alsatix.Presentation.ViewModels;

/// <summary>One seat's result for the round just shown.</summary>
public sealed record EstimationRoundLine(
    string Name,
    int Estimate,
    int Tricks,
    int Points,
    int Total,
    bool Caller,
    bool Made);
