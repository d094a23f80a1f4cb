namespace Alsatix.Localization;

public static partial class L
{
    public static string Profile_Account => UiText.Get("Profile.Account");
    public static string Social_CommandFailed => UiText.Get("Social.CommandFailed");
}
