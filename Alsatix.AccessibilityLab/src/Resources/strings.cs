using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Resources;

/// <summary>Texts and automation ids of the birth-date screen.</summary>
internal static class strings
{
    public static string BirthDateHelper => L.Onboarding_BirthDate_Helper;
    public const string Continue = "onboarding.continue";
    public const string BirthDay = "onboarding.birthDay";
    public const string BirthMonth = "onboarding.birthMonth";
    public const string BirthYear = "onboarding.birthYear";
    public const string Privacy = "onboarding.privacy";
    public const string YearFormat = "0";
}
