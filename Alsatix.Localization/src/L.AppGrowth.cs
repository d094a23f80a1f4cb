namespace Alsatix.Localization;

public static partial class L
{
    public static string Common_Main => UiText.Get("Common.Main");
    public static string Common_NoMoments => UiText.Get("Common.NoMoments");
    public static string Appearance_Save_Help => UiText.Get("Appearance.Save.Help");
    public static string Appearance_Unavailable => UiText.Get("Appearance.Unavailable");
    public static string Growth_Reload_Help => UiText.Get("Growth.Reload.Help");
    public static string GenderSetup_Title => UiText.Get("GenderSetup.Title");
    public static string GenderSetup_Intro => UiText.Get("GenderSetup.Intro");
    public static string GenderSetup_Choose => UiText.Get("GenderSetup.Choose");
    public static string GenderSetup_Description => UiText.Get("GenderSetup.Description");
    public static string Ads_Mute => UiText.Get("Ads.Mute");
    public static string Ads_MuteDescription => UiText.Get("Ads.MuteDescription");
    public static string Moments_Unlike => UiText.Get("Moments.Unlike");
    public static string Moments_Unliked => UiText.Get("Moments.Unliked");
    public static string Moments_ImageDescribed(string description) => UiText.Format("Moments.ImageDescribed", ("description", description));
}
