namespace Alsatix.AccessibilityLab;

/// <summary>Package files of the table art drawn by hand.</summary>
public static class AnimationNames
{
    public const string DiceReelRest = "Animations/dice_reel_rest.png";
    public const string BackgammonBoard = "Animations/backgammon_board.jpg";
    public const string BackgammonBoardTall = "Animations/backgammon_board_tall.jpg";
    public const string WhiteChecker = "Animations/white_checker.png";
    public const string BlackChecker = "Animations/black_checker.png";

    public static string DiceReelThrow(int value) => $"Animations/dice_reel_throw_{value}.png";
}
