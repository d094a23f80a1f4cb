namespace Alsatix.Presentation;

/// <summary>The error codes of the domino rules (DominoRuleException.ErrorCode).</summary>
public static class DominoErrorCodes
{
    public const string RequiredMove = "MoveAvailable";
    public const string StockEmpty = "StockEmpty";
    public const string DrawRequired = "MustDraw";
    public const string NotTurn = "NotYourTurn";
    public const string Eliminated = "Eliminated";
}
