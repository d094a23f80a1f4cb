namespace Alsatix.Localization;

public static partial class L
{
    public static string Error_AccountChanged => UiText.Get("Error.AccountChanged");
    public static string Error_OpenAgain => UiText.Get("Error.OpenAgain");
    public static string Error_SignInAgain => UiText.Get("Error.SignInAgain");
}
