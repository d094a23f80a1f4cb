using Alsatix.Contracts;

namespace Alsatix.Presentation;

/// <summary>The game catalogue's guide texts as the server writes them.</summary>
public static class GameId
{
    public const string ParagraphBreak = "\n\n";
    /// <summary>What the server adds to a guide whose rules protect stacks.</summary>
    public const string StackSuffix = ParagraphBreak + OnlineRaceRules.StackGuide;

    /// <summary>The server's own guides and the language it writes them in.</summary>
    public static class English
    {
        public const string Language = "ar";
        public const string BackgammonMahbusa = BackgammonGuide.Mahbusa;
        public const string BackgammonThirtyOne = BackgammonGuide.ThirtyOne;
        public const string LudoRockets = OnlineRaceRules.RocketGuide;
        public const string NinetyNine = NinetyNineGuide.Text;
        public const string Scopa = ScopaGuide.Text;
        public const string ScopaFifteen = ScopaGuide.Fifteen;
        public const string Estimation = EstimationGuide.Text;
        public const string MilleBornes = MilleBornesGuide.Text;
        public const string Splendor = SplendorGuide.Text;
        public const string Farkle = FarkleGuide.Text;
    }
}
