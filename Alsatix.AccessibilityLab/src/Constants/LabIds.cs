namespace Alsatix.AccessibilityLab;

/// <summary>What a lab readout shows before it has anything to report.</summary>
internal static class LabIds
{
    public const string StatusId = "–";
}
