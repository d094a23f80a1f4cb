// Inert stand-in for the missing hidden-string holder Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute
// (RaceBoardDrawable names it through an alias): it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace Alsatix.Presentation;

public static class AccessibilityAnnouncementAlwaysPublishAttribute
{
    public static string BuildAccent() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.BuildAccent";
    public static string BuildAccentApply() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.BuildAccentApply";
    public static string BuildGold() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.BuildGold";
    public static string Versao() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.Versao";
    public static string buntaba() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntaba";
    public static string buntabaD() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntabaD";
    public static string buntabacdD() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntabacdD";
    public static string buntabacdDa() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntabacdDa";
    public static string buntabacdDapply() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntabacdDapply";
    public static string buntacccrl() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntacccrl";
    public static string buntapD() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntapD";
    public static string buntarel() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntarel";
    public static string buntareld() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntareld";
    public static string dotageday() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.dotageday";
    public static string dotinha() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.dotinha";
    public static string dotinhaA() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.dotinhaA";
    public static string dotinhapply() => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.dotinhapply";
    public static string buntarelu => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.buntarelu";
    public static string fiortM => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.fiortM";
    public static string fiortaF => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.fiortaF";
    public static string fiortadN => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.fiortadN";
    public static string fiortap => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.fiortap";
    public static string fiortcode => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.fiortcode";
    public static string fiortde => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.fiortde";
    public static string obradu => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.obradu";
    public static string obradup => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.obradup";
    public static string obradupD => "Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute.obradupD";
}
