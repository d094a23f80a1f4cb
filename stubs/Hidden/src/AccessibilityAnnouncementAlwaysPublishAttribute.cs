// Inert stand-in for the missing hidden-string holder Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute
// (RaceBoardDrawable names it through an alias): it decodes nothing and every member returns "".
namespace Alsatix.Presentation;

public static class AccessibilityAnnouncementAlwaysPublishAttribute
{
    public static string BuildAccent() => "";
    public static string BuildAccentApply() => "";
    public static string BuildGold() => "";
    public static string Versao() => "";
    public static string buntaba() => "";
    public static string buntabaD() => "";
    public static string buntabacdD() => "";
    public static string buntabacdDa() => "";
    public static string buntabacdDapply() => "";
    public static string buntacccrl() => "";
    public static string buntapD() => "";
    public static string buntarel() => "";
    public static string buntareld() => "";
    public static string dotageday() => "";
    public static string dotinha() => "";
    public static string dotinhaA() => "";
    public static string dotinhapply() => "";
    public static string buntarelu => "";
    public static string fiortM => "";
    public static string fiortaF => "";
    public static string fiortadN => "";
    public static string fiortap => "";
    public static string fiortcode => "";
    public static string fiortde => "";
    public static string obradu => "";
    public static string obradup => "";
    public static string obradupD => "";
}
