// Inert stand-in for the missing hidden-string holder Alsatix.Chess.L that GameStyle reads (moved to Alsatix.Hidden.Chess: a class L in Alsatix.Chess would clash with Alsatix.Localization.L): it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
namespace Alsatix.Hidden.Chess;

public static class L
{
    public static string Chess_Art => "Alsatix.Hidden.Chess.L.Chess_Art";
    public static string Chess_Art2 => "Alsatix.Hidden.Chess.L.Chess_Art2";
    public static string Chess_Art3 => "Alsatix.Hidden.Chess.L.Chess_Art3";
    public static string Chess_ArtHaveFirstChoice => "Alsatix.Hidden.Chess.L.Chess_ArtHaveFirstChoice";
    public static string Chess_ArtHaveFirstChoice2 => "Alsatix.Hidden.Chess.L.Chess_ArtHaveFirstChoice2";
    public static string Chess_ArtHaveFirstChoice3 => "Alsatix.Hidden.Chess.L.Chess_ArtHaveFirstChoice3";
    public static string Chess_ArtHaveFirstChoice4 => "Alsatix.Hidden.Chess.L.Chess_ArtHaveFirstChoice4";
    public static string Chess_Happy => "Alsatix.Hidden.Chess.L.Chess_Happy";
    public static string Chess_Happy2 => "Alsatix.Hidden.Chess.L.Chess_Happy2";
    public static string Chess_Title => "Alsatix.Hidden.Chess.L.Chess_Title";
}
