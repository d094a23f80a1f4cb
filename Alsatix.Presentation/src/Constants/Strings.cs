using Alsatix.Localization;

namespace Alsatix.Presentation;

/// <summary>Texts the view models share.</summary>
public static class Strings
{
    public static string App_Name => L.App_Title;
    public static string BrailleSeparator => UiText.SentenceSeparator;
}
