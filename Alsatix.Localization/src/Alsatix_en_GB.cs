namespace Alsatix.Localization;

/// <summary>The texts of a few keys in English, whatever the language in effect.</summary>
public static class Alsatix_en_GB
{
    public static string Growth_Completion_Ineligible => In("en", () => L.Growth_Completion_Ineligible);
    public static string Growth_Completion_WithdrawnOrCancelled => In("en", () => L.Growth_Completion_WithdrawnOrCancelled);
    public static string Growth_Completion_PreviousPolicy => In("en", () => L.Growth_Completion_PreviousPolicy);

    internal static string In(string language, Func<string> text)
    {
        using (UiText.UseLanguage(language)) return text();
    }
}

/// <summary>The texts of a few keys in Arabic, whatever the language in effect.</summary>
public static class Alsatix_ar_EG
{
    public static string Growth_Completion_Ineligible => Alsatix_en_GB.In("ar", () => L.Growth_Completion_Ineligible);
    public static string Growth_Completion_WithdrawnOrCancelled => Alsatix_en_GB.In("ar", () => L.Growth_Completion_WithdrawnOrCancelled);
    public static string Growth_Completion_PreviousPolicy => Alsatix_en_GB.In("ar", () => L.Growth_Completion_PreviousPolicy);
}
