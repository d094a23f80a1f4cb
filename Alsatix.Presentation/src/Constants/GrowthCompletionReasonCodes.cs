namespace Alsatix.Presentation;

/// <summary>The GrowthCompletionReason.Code values of a match completion bonus.</summary>
public static class GrowthCompletionReasonCodes
{
    public const string Ineligible = "Ineligible";
    public const string WithdrawnOrCancelled = "WithdrawnOrCancelled";
    public const string PreviousGrantPolicy = "PreviousGrantPolicy";
    public const string InsufficientProgress = "InsufficientProgress";
}
