namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids shared by more than one control.</summary>
public static class AutomationIds
{
    public const string HomeGame = "homeGame-";
    public const string SocialChatInput = "socialChatInput";
    public const string AccountRefresh = "AccountRefresh";
    public const string AccountSavePrivacy = "AccountSavePrivacy";
    public const string AccountNameDevice = "AccountNameDevice";
    public const string AccountEnd = "AccountEnd-";

    public static class AccountRecovery
    {
        public const string Setup = "AccountRecoverySetup";
    }

    public const string GenderSetup_Root = "GenderSetup";
    public const string GenderSetup_Gender = "GenderSetup.Gender";
    public const string GenderSetup_Show = "GenderSetup.Show";
    public const string GenderSetup_Save = "GenderSetup.Save";
    public const string GenderSetup_Reload = "GenderSetup.Reload";
    public const string GenderSetup_SignOut = "GenderSetup.SignOut";
    public const string LoungeInviteAccept = "LoungeInvite.Accept";
    public const string LoungeInviteDecline = "LoungeInvite.Decline";
    public const string LoungeInviteLater = "LoungeInvite.Later";
}
