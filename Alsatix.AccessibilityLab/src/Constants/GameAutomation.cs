namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids of the account recovery screen.</summary>
public static class GameAutomation
{
    public const string RecoveryEmail = "Recovery.Email";
    public const string RecoveryCurrentPassword = "Recovery.CurrentPassword";
    public const string RecoverySend = "Recovery.Send";
    public const string RecoveryCode = "Recovery.Code";
    public const string RecoveryVerify = "Recovery.Verify";
    public const string RecoveryResend = "Recovery.Resend";
    public const string RecoveryPassword = "Recovery.Password";
    public const string RecoveryConfirmPassword = "Recovery.ConfirmPassword";
    public const string RecoverySavePassword = "Recovery.SavePassword";
    public const string RecoveryCompleted = "Recovery.Completed";
    public const string RecoveryAgain = "Recovery.Again";
    public const string RecoveryRetry = "Recovery.Retry";
    public const string RecoveryBack = "Recovery.Back";
}
