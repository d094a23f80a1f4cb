namespace Alsatix.AccessibilityLab;

/// <summary>Storage key of the signed-in account (OnlineServices keeps it under the same key) and its empty value.</summary>
internal static class SessionStorage
{
    public const string SessionToken = "alsatix.account.v1";
    public const string EmptyToken = "";
}
