namespace Alsatix.Presentation.ViewModels;

/// <summary>One announced rule outcome of a Mille Bornes match: who acted, on whom, and the value
/// before and after.</summary>
public sealed record MilleBornesPresentation(
    long Sequence,
    int ActorSeat,
    int? TargetSeat,
    string Kind,
    int Before,
    int After);
