namespace Alsatix.Localization;

public static partial class L
{
    public static string ChessMaterial_Group(string piece, int count) => UiText.Format("ChessMaterial.Group", ("piece", piece), ("count", count));
    public static string DominoSpeech_CurrentRound => UiText.Get("DominoSpeech.CurrentRound");
    public static string Domino_NoResult => UiText.Get("Domino.NoResult");
    public static string Splendor_FinalRoundTail => UiText.Get("Splendor.FinalRoundTail");
    public static string Splendor_Did => UiText.Get("Splendor.Did");
    public static string Splendor_Count => UiText.Get("Splendor.Count");
    public static string Splendor_CardBriefPoints(string colour, int points) => UiText.Format("Splendor.CardBriefPoints", ("colour", colour), ("points", points));
    public static string Splendor_CardReady => UiText.Get("Splendor.CardReady");
    public static string Splendor_Missing(string tokens) => UiText.Format("Splendor.Missing", ("tokens", tokens));
    public static string Splendor_MissingGold(int gold) => UiText.Format("Splendor.MissingGold", ("gold", gold));
    public static string Splendor_ReservedTag => UiText.Get("Splendor.ReservedTag");
    public static string Splendor_TargetTag => UiText.Get("Splendor.TargetTag");
    public static string Splendor_GemForTarget(int count) => UiText.Format("Splendor.GemForTarget", ("count", count));
    public static string Splendor_NobleEarned => UiText.Get("Splendor.NobleEarned");
    public static string Splendor_NobleMissing(string tokens) => UiText.Format("Splendor.NobleMissing", ("tokens", tokens));
    public static string Splendor_TargetCleared => UiText.Get("Splendor.TargetCleared");
    public static string Splendor_TargetChosen(string need) => UiText.Format("Splendor.TargetChosen", ("need", need));
    public static string Splendor_NoTarget => UiText.Get("Splendor.NoTarget");
    public static string Splendor_Mine(string tokens, string bonuses, int points, int reserved) => UiText.Format("Splendor.Mine", ("tokens", tokens), ("bonuses", bonuses), ("points", points), ("reserved", reserved));
    public static string Splendor_Closest => UiText.Get("Splendor.Closest");
    public static string Splendor_TargetReady => UiText.Get("Splendor.TargetReady");
    public static string Splendor_NothingForTarget => UiText.Get("Splendor.NothingForTarget");
    public static string Splendor_TargetGone => UiText.Get("Splendor.TargetGone");
    public static string Splendor_TargetMissing(string need) => UiText.Format("Splendor.TargetMissing", ("need", need));
    public static string Splendor_ClearTarget => UiText.Get("Splendor.ClearTarget");
    public static string Splendor_SetTarget => UiText.Get("Splendor.SetTarget");
    public static string Splendor_FullPrice => UiText.Get("Splendor.FullPrice");
    public static string Splendor_TakeTwo => UiText.Get("Splendor.TakeTwo");
    public static string Splendor_TakeForTarget => UiText.Get("Splendor.TakeForTarget");
}
