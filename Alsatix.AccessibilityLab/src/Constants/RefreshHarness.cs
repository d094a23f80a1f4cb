namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids of the sign-in form.</summary>
public static class RefreshHarness
{
    public const string FieldAutomationId = "Account.UserName";
    public const string PasswordAutomationId = "Account.Password";
    public const string SignInButtonAutomationId = "Account.SignIn";
    public const string RegisterButtonAutomationId = "Account.Register";
}
