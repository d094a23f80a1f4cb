namespace Alsatix.AccessibilityLab.Pages;

/// <summary>The separators, glyphs and element keys the Case Files table page joins its texts and ids with.</summary>
internal static class InvestigationWords
{
    public const string Sentence = ". ";
    public const string Gap = " ";
    public const string StatementSeparator = " ";
    public const string OpenAside = " (";
    public const string CloseAside = ")";
    public const string BlackoutSeparator = ". ";
    public const string RevealSeparator = ". ";
    public const string ListSeparator = ",";
    public const string PartSeparator = "|";
    public const string Key = "|";
    public const string Sep = ",";
    public const string OnceKey = "once:";
    public const string MethodLine = "\u2620";
    public const string MotiveLine = "\u2665";
    public const string NoteGlyph = "\u270E";
    public const string PublicGlyph = "\u2691";
    public const string AnnouncementGlyph = "\u2757";
    public const string PiecePrefix = "piece:";
    public const string FileIdPrefix = "investigation-file-";
    public const string NoteIdPrefix = "investigation-note-";
    public const string PublicIdPrefix = "investigation-public-";
    public const string AnnouncementIdPrefix = "investigation-announcement-";
    /// <summary>The source of a fact card the player drew.</summary>
    public const string OwnSource = "drawn";
}

/// <summary>The keys the page publishes each element's screen-reader actions under.</summary>
internal static class PieceKeys
{
    public const string Hand = "hand:";
    public const string Suspect = "suspect:";
    public const string Method = "method:";
    public const string Motive = "motive:";
    public const string Own = "own:";
}
