namespace Alsatix.AccessibilityLab;

/// <summary>The value a control shows or is named by before its own is known.</summary>
internal static class AccessibleFallbacks
{
    public const string NotAvailable = "";
}
