namespace Alsatix.Localization;

public static partial class L
{
    public static string Terms_Title => UiText.Get("Terms.Title");
    public static string Terms_Summary => UiText.Get("Terms.Summary");
    public static string Terms_Read => UiText.Get("Terms.Read");
    public static string Terms_Agree => UiText.Get("Terms.Agree");
    public static string Settings_BotMessages_Title => UiText.Get("Settings.BotMessages.Title");
    public static string Settings_BotMessages_Switch => UiText.Get("Settings.BotMessages.Switch");
    public static string Settings_BotMessages_Description => UiText.Get("Settings.BotMessages.Description");
    public static string Onboarding_Title => UiText.Get("Onboarding.Title");
    public static string Onboarding_Introduction => UiText.Get("Onboarding.Introduction");
    public static string Onboarding_Declaration => UiText.Get("Onboarding.Declaration");
    public static string Onboarding_StorageNotice => UiText.Get("Onboarding.StorageNotice");
    public static string Onboarding_ReadFailed => UiText.Get("Onboarding.ReadFailed");
    public static string Onboarding_SaveFailed => UiText.Get("Onboarding.SaveFailed");
    public static string Onboarding_BirthDate_Title => UiText.Get("Onboarding.BirthDate.Title");
    public static string Onboarding_BirthDate_Helper => UiText.Get("Onboarding.BirthDate.Helper");
    public static string Onboarding_BirthDate_WheelInstruction => UiText.Get("Onboarding.BirthDate.WheelInstruction");
    public static string Onboarding_BirthDate_Month => UiText.Get("Onboarding.BirthDate.Month");
    public static string Onboarding_BirthDate_Year => UiText.Get("Onboarding.BirthDate.Year");
    public static string Onboarding_BirthDate_DayReset => UiText.Get("Onboarding.BirthDate.DayReset");
    public static string Default_Native_Name => UiText.Get("Default.NativeName");
    public static string Default_Spanish_Native_Name => UiText.Get("Default.SpanishNativeName");
}
