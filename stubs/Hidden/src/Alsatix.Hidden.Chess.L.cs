// Inert stand-in for the missing hidden-string holder Alsatix.Chess.L that GameStyle reads (moved to Alsatix.Hidden.Chess: a class L in Alsatix.Chess would clash with Alsatix.Localization.L): it decodes nothing and every member returns "".
namespace Alsatix.Hidden.Chess;

public static class L
{
    public static string Chess_Art => "";
    public static string Chess_Art2 => "";
    public static string Chess_Art3 => "";
    public static string Chess_ArtHaveFirstChoice => "";
    public static string Chess_ArtHaveFirstChoice2 => "";
    public static string Chess_ArtHaveFirstChoice3 => "";
    public static string Chess_ArtHaveFirstChoice4 => "";
    public static string Chess_Happy => "";
    public static string Chess_Happy2 => "";
    public static string Chess_Title => "";
}
