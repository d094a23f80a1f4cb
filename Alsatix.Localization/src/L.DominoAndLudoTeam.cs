/*
 * Exposes named C# accessors for the race board, race rules, ludo team lobby, domino table and
 * domino speech texts, each of which forwards a fixed key such as "Domino.Turn" to UiText.
 * Parameterless properties call UiText.Get with the key alone. Methods with ordinary parameters
 * call UiText.Format with the key and one (name, value) tuple per argument. The two count methods
 * call UiText.Plural with the key and a long. The class holds no state and needs no setup or call
 * order, so any accessor can be called at any time.
 */
using System.Diagnostics.CodeAnalysis;
using System.Resources;

#pragma warning disable 1591

namespace Alsatix.Localization;

public static partial class L
{
	/// <summary>
	/// Tuples are built in parameter order with string literals as their first items. Renaming a C#
	/// parameter therefore leaves the placeholder name untouched, while editing the literal changes
	/// what UiText.Format receives. RaceTable_Practice("x") passes key "RaceTable.Practice" and the
	/// single pair ("name", "x").
	/// </summary>
	public static string RaceTable_Practice(string name) { return UiText.Format("RaceTable.Practice", ("name", name)); }
	public static string RaceTable_Die(string die, string status) { return UiText.Format("RaceTable.Die", ("die", die), ("status", status)); }
	/// <summary>
	/// RaceTable_At(12) passes "RaceTable.At" with ("square", 12). The integer goes in as is, and
	/// any number formatting is left to UiText.Format.
	/// </summary>
	public static string RaceTable_At(int square) { return UiText.Format("RaceTable.At", ("square", square)); }
	/// <summary>
	/// RaceTable_Jump("x", 40) passes two pairs in this order: ("jump", "x") and then ("square",
	/// 40).
	/// </summary>
	public static string RaceTable_Jump(string jump, int square) { return UiText.Format("RaceTable.Jump", ("jump", jump), ("square", square)); }
	public static string RaceTable_ChooseColor(string color, string corner) { return UiText.Format("RaceTable.ChooseColor", ("color", color), ("corner", corner)); }
	/// <summary>
	/// Each read of a property like this calls UiText.Get with its key again, because L stores
	/// nothing. A string already returned to a caller stays whatever it was when it was read.
	/// </summary>
	public static string RaceTable_LadderTo { get => UiText.Get("RaceTable.LadderTo"); }
	public static string RaceTable_SnakeTo { get => UiText.Get("RaceTable.SnakeTo"); }
	/// <summary>
	/// All the RaceRules accessors take no arguments, so their whole text comes from the key
	/// lookup.
	/// </summary>
	public static string RaceRules_Ludo { get => UiText.Get("RaceRules.Ludo"); }
	public static string RaceRules_ColorChoice { get => UiText.Get("RaceRules.ColorChoice"); }
	public static string RaceRules_SeatedStart { get => UiText.Get("RaceRules.SeatedStart"); }
	public static string RaceRules_ColorSix { get => UiText.Get("RaceRules.ColorSix"); }
	public static string RaceRules_Enter { get => UiText.Get("RaceRules.Enter"); }
	public static string RaceRules_RollFirst { get => UiText.Get("RaceRules.RollFirst"); }
	/// <summary>
	/// RaceRules_Legacy and RaceRules_LegacyStacks are separate keys, and neither one is built from
	/// the other in this class.
	/// </summary>
	public static string RaceRules_Legacy { get => UiText.Get("RaceRules.Legacy"); }
	public static string RaceRules_Safe { get => UiText.Get("RaceRules.Safe"); }
	public static string RaceRules_LegacyStacks { get => UiText.Get("RaceRules.LegacyStacks"); }
	/// <summary>
	/// CaptureBonus and NoCaptureBonus are two independent keys. Nothing here picks between them;
	/// the caller reads whichever one applies.
	/// </summary>
	public static string RaceRules_CaptureBonus { get => UiText.Get("RaceRules.CaptureBonus"); }
	public static string RaceRules_NoCaptureBonus { get => UiText.Get("RaceRules.NoCaptureBonus"); }
	public static string RaceRules_HomeBonus { get => UiText.Get("RaceRules.HomeBonus"); }
	public static string RaceRules_Finish { get => UiText.Get("RaceRules.Finish"); }
	public static string RaceRules_Snakes { get => UiText.Get("RaceRules.Snakes"); }
	public static string RaceRules_Stack { get => UiText.Get("RaceRules.Stack"); }
	public static string RaceRules_Rocket { get => UiText.Get("RaceRules.Rocket"); }
	/// <summary>
	/// This member uses the "Race" prefix rather than "RaceTable" or "RaceRules". As everywhere
	/// here, the member name repeats the key with the dot turned into an underscore, so searching
	/// for either one finds the other. It passes ("number", number) and then ("color", color).
	/// </summary>
	public static string Race_CaptureDetail(int number, string color) { return UiText.Format("Race.CaptureDetail", ("number", number), ("color", color)); }
	/// <summary>
	/// This starts the LudoTeam group, which is all parameterless properties except
	/// LudoTeam_CodeValue.
	/// </summary>
	public static string LudoTeam_Title { get => UiText.Get("LudoTeam.Title"); }
	public static string LudoTeam_Heading { get => UiText.Get("LudoTeam.Heading"); }
	public static string LudoTeam_Code { get => UiText.Get("LudoTeam.Code"); }
	public static string LudoTeam_Copied { get => UiText.Get("LudoTeam.Copied"); }
	public static string LudoTeam_CodeInput { get => UiText.Get("LudoTeam.CodeInput"); }
	/// <summary>
	/// Code, CodeInput, CodeSpeech and CodeValue are four distinct keys, and changing one does not
	/// affect the others.
	/// </summary>
	public static string LudoTeam_CodeSpeech { get => UiText.Get("LudoTeam.CodeSpeech"); }
	public static string LudoTeam_Create { get => UiText.Get("LudoTeam.Create"); }
	public static string LudoTeam_Join { get => UiText.Get("LudoTeam.Join"); }
	public static string LudoTeam_Clock { get => UiText.Get("LudoTeam.Clock"); }
	public static string LudoTeam_Search { get => UiText.Get("LudoTeam.Search"); }
	public static string LudoTeam_Open { get => UiText.Get("LudoTeam.Open"); }
	public static string LudoTeam_Leave { get => UiText.Get("LudoTeam.Leave"); }
	public static string LudoTeam_Refresh { get => UiText.Get("LudoTeam.Refresh"); }
	public static string LudoTeam_SignIn { get => UiText.Get("LudoTeam.SignIn"); }
	public static string LudoTeam_Solo { get => UiText.Get("LudoTeam.Solo"); }
	public static string LudoTeam_Hint { get => UiText.Get("LudoTeam.Hint"); }
	public static string LudoTeam_Checking { get => UiText.Get("LudoTeam.Checking"); }
	public static string LudoTeam_Player { get => UiText.Get("LudoTeam.Player"); }
	/// <summary>
	/// LudoTeam_CodeValue("AB12") passes "LudoTeam.CodeValue" with the single pair ("code",
	/// "AB12").
	/// </summary>
	public static string LudoTeam_CodeValue(string code) { return UiText.Format("LudoTeam.CodeValue", ("code", code)); }
	public static string LudoTeam_SignInRequired { get => UiText.Get("LudoTeam.SignInRequired"); }
	public static string LudoTeam_AccountChanged { get => UiText.Get("LudoTeam.AccountChanged"); }
	public static string LudoTeam_Pending { get => UiText.Get("LudoTeam.Pending"); }
	public static string LudoTeam_Complete { get => UiText.Get("LudoTeam.Complete"); }
	public static string LudoTeam_ShareCode { get => UiText.Get("LudoTeam.ShareCode"); }
	public static string LudoTeam_Searching { get => UiText.Get("LudoTeam.Searching"); }
	public static string LudoTeam_Matched { get => UiText.Get("LudoTeam.Matched"); }
	public static string LudoTeam_Closed { get => UiText.Get("LudoTeam.Closed"); }
	/// <summary>
	/// NotFound, Full, LeaderRequired, Started, Busy and Failed are separate keys. Mapping an
	/// outcome to one of them is left to the caller.
	/// </summary>
	public static string LudoTeam_NotFound { get => UiText.Get("LudoTeam.NotFound"); }
	public static string LudoTeam_Full { get => UiText.Get("LudoTeam.Full"); }
	public static string LudoTeam_LeaderRequired { get => UiText.Get("LudoTeam.LeaderRequired"); }
	public static string LudoTeam_Started { get => UiText.Get("LudoTeam.Started"); }
	public static string LudoTeam_Busy { get => UiText.Get("LudoTeam.Busy"); }
	public static string LudoTeam_Failed { get => UiText.Get("LudoTeam.Failed"); }
	/// <summary>
	/// Domino_Bot(2) and Domino_PlayerNumber(2) both pass ("number", 2), but under different keys,
	/// so the two texts can differ.
	/// </summary>
	public static string Domino_Bot(int number) { return UiText.Format("Domino.Bot", ("number", number)); }
	public static string Domino_PlayerNumber(int number) { return UiText.Format("Domino.PlayerNumber", ("number", number)); }
	public static string Domino_PlayEnd(string end) { return UiText.Format("Domino.PlayEnd", ("end", end)); }
	public static string Domino_PresentingMove(string name) { return UiText.Format("Domino.PresentingMove", ("name", name)); }
	public static string Domino_Turn(string name) { return UiText.Format("Domino.Turn", ("name", name)); }
	public static string Domino_RoundWinner(string name) { return UiText.Format("Domino.RoundWinner", ("name", name)); }
	public static string Domino_MatchWinner(string name) { return UiText.Format("Domino.MatchWinner", ("name", name)); }
	/// <summary>
	/// Domino_RoundInfo(3, 14) passes "Domino.RoundInfo" with ("round", 3) and then ("stock", 14).
	/// </summary>
	public static string Domino_RoundInfo(int round, int stock) { return UiText.Format("Domino.RoundInfo", ("round", round), ("stock", stock)); }
	/// <summary>
	/// Domino_FivesTarget and Domino_Target both pass a ("target", …) pair under different keys. In
	/// the same way, Domino_EliminationLimit, Domino_Elimination and Domino_ScoringNote each pass a
	/// ("limit", …) pair under their own key.
	/// </summary>
	public static string Domino_FivesTarget(int target) { return UiText.Format("Domino.FivesTarget", ("target", target)); }
	public static string Domino_EliminationLimit(int limit) { return UiText.Format("Domino.EliminationLimit", ("limit", limit)); }
	/// <summary>
	/// This mixes integer and string values in one call. Domino_HandInfo(5, "x", 30) passes
	/// ("count", 5), ("label", "x") and ("score", 30).
	/// </summary>
	public static string Domino_HandInfo(int count, string label, int score) { return UiText.Format("Domino.HandInfo", ("count", count), ("label", label), ("score", score)); }
	public static string Domino_EndsTotal(int total) { return UiText.Format("Domino.EndsTotal", ("total", total)); }
	public static string Domino_EndPrefix(string end) { return UiText.Format("Domino.EndPrefix", ("end", end)); }
	public static string Domino_Unstarted(string value) { return UiText.Format("Domino.Unstarted", ("value", value)); }
	public static string Domino_Double(string tile, int points) { return UiText.Format("Domino.Double", ("tile", tile), ("points", points)); }
	/// <summary>
	/// This passes four pairs: name, score, count, state. Domino_SeatDetail further down passes
	/// only count and score, under its own key.
	/// </summary>
	public static string Domino_SeatSummary(string name, int score, int count, string state) { return UiText.Format("Domino.SeatSummary", ("name", name), ("score", score), ("count", count), ("state", state)); }
	/// <summary>
	/// Domino_EmptyEnd, Domino_ClosedEnd, Domino_EndPrefix and Domino_PlayEnd all take the same
	/// "end" string but use different keys.
	/// </summary>
	public static string Domino_EmptyEnd(string end) { return UiText.Format("Domino.EmptyEnd", ("end", end)); }
	public static string Domino_ClosedEnd(string end) { return UiText.Format("Domino.ClosedEnd", ("end", end)); }
	public static string Domino_WithdrawnName(string name) { return UiText.Format("Domino.WithdrawnName", ("name", name)); }
	public static string Domino_Closer(string name) { return UiText.Format("Domino.Closer", ("name", name)); }
	public static string Domino_Target(int target) { return UiText.Format("Domino.Target", ("target", target)); }
	public static string Domino_Elimination(int limit) { return UiText.Format("Domino.Elimination", ("limit", limit)); }
	public static string Domino_WithdrawnPrefix(string name) { return UiText.Format("Domino.WithdrawnPrefix", ("name", name)); }
	public static string Domino_ScoringNote(int limit) { return UiText.Format("Domino.ScoringNote", ("limit", limit)); }
	/// <summary>
	/// This passes the seconds through a ("seconds", …) placeholder. Domino_NextRoundCountdown
	/// instead gives its count to UiText.Plural with no placeholder name.
	/// </summary>
	public static string Domino_NextRoundNote(int seconds) { return UiText.Format("Domino.NextRoundNote", ("seconds", seconds)); }
	public static string Domino_CloserNote(string name) { return UiText.Format("Domino.CloserNote", ("name", name)); }
	public static string Domino_SeatDetail(int count, int score) { return UiText.Format("Domino.SeatDetail", ("count", count), ("score", score)); }
	public static string Domino_TeamPips(int pips) { return UiText.Format("Domino.TeamPips", ("pips", pips)); }
	public static string Domino_HandPips(int pips) { return UiText.Format("Domino.HandPips", ("pips", pips)); }
	/// <summary>
	/// Tile and end arrive as strings the caller has already built, and this class passes them
	/// through without changing them.
	/// </summary>
	public static string Domino_Mismatch(string tile) { return UiText.Format("Domino.Mismatch", ("tile", tile)); }
	public static string Domino_Played(string tile, string end) { return UiText.Format("Domino.Played", ("tile", tile), ("end", end)); }
	public static string Domino_Selected(string tile) { return UiText.Format("Domino.Selected", ("tile", tile)); }
	public static string Domino_Suggestion(string tile, string end) { return UiText.Format("Domino.Suggestion", ("tile", tile), ("end", end)); }
	/// <summary>
	/// The parameterless Domino properties start here.
	/// </summary>
	public static string Domino_TeamTotal { get => UiText.Get("Domino.TeamTotal"); }
	public static string Domino_YourTotal { get => UiText.Get("Domino.YourTotal"); }
	public static string Domino_EliminatedSuffix { get => UiText.Get("Domino.EliminatedSuffix"); }
	public static string Domino_AndSeparator { get => UiText.Get("Domino.AndSeparator"); }
	/// <summary>
	/// UiText.Plural receives the key and the count as a long, not as a tuple. An int argument
	/// widens to long implicitly, so callers can pass one directly. The expression-bodied "=&gt;"
	/// form and the block bodies elsewhere compile to the same kind of call.
	/// </summary>
	public static string Domino_NextRoundCountdown(long count) => UiText.Plural("Domino.NextRoundCountdown", count);
	public static string Domino_You { get => UiText.Get("Domino.You"); }
	public static string Domino_YouSuffix { get => UiText.Get("Domino.YouSuffix"); }
	public static string Domino_SelectionPrompt { get => UiText.Get("Domino.SelectionPrompt"); }
	public static string Domino_RequestFailed { get => UiText.Get("Domino.RequestFailed"); }
	/// <summary>
	/// Domino_Drawn reads "Domino.Drawn" and takes no argument. DominoSpeech_Drawn further down is
	/// a separate key that takes a tiles string.
	/// </summary>
	public static string Domino_Drawn { get => UiText.Get("Domino.Drawn"); }
	public static string Domino_Passed { get => UiText.Get("Domino.Passed"); }
	public static string Domino_RoundStarted { get => UiText.Get("Domino.RoundStarted"); }
	/// <summary>
	/// Domino_PlayPrefix is parameterless, unlike Domino_PlayEnd, which formats an "end" value.
	/// </summary>
	public static string Domino_PlayPrefix { get => UiText.Get("Domino.PlayPrefix"); }
	public static string Domino_Reconnect { get => UiText.Get("Domino.Reconnect"); }
	public static string Domino_Retry { get => UiText.Get("Domino.Retry"); }
	public static string Domino_Unavailable { get => UiText.Get("Domino.Unavailable"); }
	public static string Domino_DisconnectedPrefix { get => UiText.Get("Domino.DisconnectedPrefix"); }
	public static string Domino_PresentingResult { get => UiText.Get("Domino.PresentingResult"); }
	public static string Domino_YourTurn { get => UiText.Get("Domino.YourTurn"); }
	public static string Domino_NoDoubleDeal { get => UiText.Get("Domino.NoDoubleDeal"); }
	public static string Domino_DeductedRound { get => UiText.Get("Domino.DeductedRound"); }
	public static string Domino_TieNoPoints { get => UiText.Get("Domino.TieNoPoints"); }
	public static string Domino_TeamRoundWin { get => UiText.Get("Domino.TeamRoundWin"); }
	public static string Domino_RoundWin { get => UiText.Get("Domino.RoundWin"); }
	public static string Domino_OtherTeamRoundWin { get => UiText.Get("Domino.OtherTeamRoundWin"); }
	public static string Domino_TeamMatchWin { get => UiText.Get("Domino.TeamMatchWin"); }
	public static string Domino_MatchWin { get => UiText.Get("Domino.MatchWin"); }
	public static string Domino_OtherTeamMatchWin { get => UiText.Get("Domino.OtherTeamMatchWin"); }
	public static string Domino_Ended { get => UiText.Get("Domino.Ended"); }
	public static string Domino_PracticeEnded { get => UiText.Get("Domino.PracticeEnded"); }
	public static string Domino_WaitingReady { get => UiText.Get("Domino.WaitingReady"); }
	public static string Domino_TeamLimit { get => UiText.Get("Domino.TeamLimit"); }
	public static string Domino_HiddenHands { get => UiText.Get("Domino.HiddenHands"); }
	public static string Domino_SpectatorSuffix { get => UiText.Get("Domino.SpectatorSuffix"); }
	public static string Domino_EmptyChain { get => UiText.Get("Domino.EmptyChain"); }
	public static string Domino_FourScoring { get => UiText.Get("Domino.FourScoring"); }
	public static string Domino_AutomaticArm { get => UiText.Get("Domino.AutomaticArm"); }
	public static string Domino_FillArms { get => UiText.Get("Domino.FillArms"); }
	public static string Domino_WaitingFirstTile { get => UiText.Get("Domino.WaitingFirstTile"); }
	public static string Domino_EmptyTable { get => UiText.Get("Domino.EmptyTable"); }
	public static string Domino_Start { get => UiText.Get("Domino.Start"); }
	/// <summary>
	/// Domino_Closed is its own key, distinct from LudoTeam_Closed and from the formatted
	/// Domino_ClosedEnd.
	/// </summary>
	public static string Domino_Closed { get => UiText.Get("Domino.Closed"); }
	public static string Domino_WaitingOthers { get => UiText.Get("Domino.WaitingOthers"); }
	public static string Domino_NextNow { get => UiText.Get("Domino.NextNow"); }
	public static string Domino_StartingNext { get => UiText.Get("Domino.StartingNext"); }
	public static string Domino_AutoStart { get => UiText.Get("Domino.AutoStart"); }
	public static string Domino_RedealNote { get => UiText.Get("Domino.RedealNote"); }
	public static string Domino_ClosedDeducted { get => UiText.Get("Domino.ClosedDeducted"); }
	public static string Domino_TieNote { get => UiText.Get("Domino.TieNote"); }
	public static string Domino_LeaveSpectating { get => UiText.Get("Domino.LeaveSpectating"); }
	public static string Domino_ReturnEntry { get => UiText.Get("Domino.ReturnEntry"); }
	public static string Domino_AnotherMatch { get => UiText.Get("Domino.AnotherMatch"); }
	public static string Domino_NewMatch { get => UiText.Get("Domino.NewMatch"); }
	public static string Domino_Preparing { get => UiText.Get("Domino.Preparing"); }
	public static string Domino_PreparingFull { get => UiText.Get("Domino.PreparingFull"); }
	public static string Domino_OtherTeamWon { get => UiText.Get("Domino.OtherTeamWon"); }
	public static string Domino_OtherPlayerWon { get => UiText.Get("Domino.OtherPlayerWon"); }
	public static string Domino_NoOpeningDouble { get => UiText.Get("Domino.NoOpeningDouble"); }
	public static string Domino_ThirtyOneSettlement { get => UiText.Get("Domino.ThirtyOneSettlement"); }
	public static string Domino_FivesTie { get => UiText.Get("Domino.FivesTie"); }
	public static string Domino_ThirtyOneScoring { get => UiText.Get("Domino.ThirtyOneScoring"); }
	public static string Domino_FivesScoring { get => UiText.Get("Domino.FivesScoring"); }
	public static string Domino_TeamTie { get => UiText.Get("Domino.TeamTie"); }
	public static string Domino_TeamScoring { get => UiText.Get("Domino.TeamScoring"); }
	public static string Domino_LowestTie { get => UiText.Get("Domino.LowestTie"); }
	public static string Domino_SettlementTarget { get => UiText.Get("Domino.SettlementTarget"); }
	public static string Domino_TeammateSuffix { get => UiText.Get("Domino.TeammateSuffix"); }
	/// <summary>
	/// Domino_Withdrawn takes no arguments, while Domino_WithdrawnName and Domino_WithdrawnPrefix
	/// each format a ("name", …) pair under their own keys.
	/// </summary>
	public static string Domino_Withdrawn { get => UiText.Get("Domino.Withdrawn"); }
	public static string Domino_Eliminated { get => UiText.Get("Domino.Eliminated"); }
	public static string Domino_TheirTurn { get => UiText.Get("Domino.TheirTurn"); }
	public static string Domino_Teammate { get => UiText.Get("Domino.Teammate"); }
	public static string Domino_Playing { get => UiText.Get("Domino.Playing"); }
	public static string Domino_WinningTeam { get => UiText.Get("Domino.WinningTeam"); }
	public static string Domino_Winner { get => UiText.Get("Domino.Winner"); }
	public static string Domino_Ready { get => UiText.Get("Domino.Ready"); }
	public static string Domino_WaitingTheirReady { get => UiText.Get("Domino.WaitingTheirReady"); }
	public static string Domino_EliminatedLabelSuffix { get => UiText.Get("Domino.EliminatedLabelSuffix"); }
	public static string Domino_SessionChanged { get => UiText.Get("Domino.SessionChanged"); }
	public static string Domino_Restoring { get => UiText.Get("Domino.Restoring"); }
	public static string Domino_PendingRequest { get => UiText.Get("Domino.PendingRequest"); }
	public static string Domino_Connected { get => UiText.Get("Domino.Connected"); }
	public static string Domino_Disconnected { get => UiText.Get("Domino.Disconnected"); }
	public static string Domino_WaitConfirmation { get => UiText.Get("Domino.WaitConfirmation"); }
	public static string Domino_ClearedSelection { get => UiText.Get("Domino.ClearedSelection"); }
	public static string Domino_KeyboardEndHint { get => UiText.Get("Domino.KeyboardEndHint"); }
	public static string Domino_ChooseTileHint { get => UiText.Get("Domino.ChooseTileHint"); }
	public static string Domino_ReadyRecorded { get => UiText.Get("Domino.ReadyRecorded"); }
	public static string Domino_Confirmed { get => UiText.Get("Domino.Confirmed"); }
	public static string Domino_SuggestDraw { get => UiText.Get("Domino.SuggestDraw"); }
	public static string Domino_SuggestPass { get => UiText.Get("Domino.SuggestPass"); }
	public static string Domino_Rules { get => UiText.Get("Domino.Rules"); }
	public static string Domino_Understood { get => UiText.Get("Domino.Understood"); }
	public static string Domino_LeavePractice { get => UiText.Get("Domino.LeavePractice"); }
	public static string Domino_LeaveDisconnected { get => UiText.Get("Domino.LeaveDisconnected"); }
	public static string Domino_LeaveTable { get => UiText.Get("Domino.LeaveTable"); }
	/// <summary>
	/// Domino_Yes and Domino_No sit under the Domino prefix, so other groups do not share them.
	/// </summary>
	public static string Domino_Yes { get => UiText.Get("Domino.Yes"); }
	public static string Domino_No { get => UiText.Get("Domino.No"); }
	public static string Domino_WithdrawalPending { get => UiText.Get("Domino.WithdrawalPending"); }
	public static string Domino_DeclineTitle { get => UiText.Get("Domino.DeclineTitle"); }
	public static string Domino_WithdrawTitle { get => UiText.Get("Domino.WithdrawTitle"); }
	public static string Domino_DeclineQuestion { get => UiText.Get("Domino.DeclineQuestion"); }
	public static string Domino_TeamWithdrawQuestion { get => UiText.Get("Domino.TeamWithdrawQuestion"); }
	public static string Domino_ThreeWithdrawQuestion { get => UiText.Get("Domino.ThreeWithdrawQuestion"); }
	public static string Domino_WithdrawQuestion { get => UiText.Get("Domino.WithdrawQuestion"); }
	public static string Domino_NewMatchTitle { get => UiText.Get("Domino.NewMatchTitle"); }
	public static string Domino_NewMatchQuestion { get => UiText.Get("Domino.NewMatchQuestion"); }
	public static string Domino_KeepCurrent { get => UiText.Get("Domino.KeepCurrent"); }
	public static string Domino_NewPractice { get => UiText.Get("Domino.NewPractice"); }
	public static string Domino_YouWithdrew { get => UiText.Get("Domino.YouWithdrew"); }
	public static string Domino_YouDeclined { get => UiText.Get("Domino.YouDeclined"); }
	/// <summary>
	/// Domino_EndMismatch through Domino_Rejected are each a separate parameterless key. Only
	/// Domino_Mismatch, above, formats a tile into its text.
	/// </summary>
	public static string Domino_EndMismatch { get => UiText.Get("Domino.EndMismatch"); }
	public static string Domino_MoveAvailable { get => UiText.Get("Domino.MoveAvailable"); }
	/// <summary>
	/// Domino_StockEmpty and DominoSpeech_StockEmpty are different keys, so the on-screen text and
	/// the spoken text can be edited independently.
	/// </summary>
	public static string Domino_StockEmpty { get => UiText.Get("Domino.StockEmpty"); }
	public static string Domino_MustDraw { get => UiText.Get("Domino.MustDraw"); }
	public static string Domino_NotYourTurn { get => UiText.Get("Domino.NotYourTurn"); }
	public static string Domino_EliminatedError { get => UiText.Get("Domino.EliminatedError"); }
	public static string Domino_MoveFailed { get => UiText.Get("Domino.MoveFailed"); }
	public static string Domino_VersionConflict { get => UiText.Get("Domino.VersionConflict"); }
	public static string Domino_ServerBusy { get => UiText.Get("Domino.ServerBusy"); }
	public static string Domino_Forbidden { get => UiText.Get("Domino.Forbidden"); }
	public static string Domino_Rejected { get => UiText.Get("Domino.Rejected"); }
	/// <summary>
	/// This starts the DominoSpeech group. Like Domino_NextRoundCountdown, DominoSpeech_TileCount
	/// hands a bare long count to UiText.Plural.
	/// </summary>
	public static string DominoSpeech_TileCount(long count) => UiText.Plural("DominoSpeech.TileCount", count);
	public static string DominoSpeech_Pass(string name) { return UiText.Format("DominoSpeech.Pass", ("name", name)); }
	/// <summary>
	/// DominoSpeech_Play("x", "y", "z") passes ("name", "x"), ("tile", "y") and ("end", "z") in
	/// that order.
	/// </summary>
	public static string DominoSpeech_Play(string name, string tile, string end) { return UiText.Format("DominoSpeech.Play", ("name", name), ("tile", tile), ("end", end)); }
	public static string DominoSpeech_Drawn(string tiles) { return UiText.Format("DominoSpeech.Drawn", ("tiles", tiles)); }
	public static string DominoSpeech_Playable(string tile) { return UiText.Format("DominoSpeech.Playable", ("tile", tile)); }
	/// <summary>
	/// DominoSpeech_OpponentDraw("x", 2, 5) passes ("name", "x"), ("count", 2) and ("hand", 5). The
	/// two integers have different placeholder names, so swapping the arguments at a call site
	/// would put each number in the other's slot.
	/// </summary>
	public static string DominoSpeech_OpponentDraw(string name, int count, int hand) { return UiText.Format("DominoSpeech.OpponentDraw", ("name", name), ("count", count), ("hand", hand)); }
	public static string DominoSpeech_Opponent { get => UiText.Get("DominoSpeech.Opponent"); }
	public static string DominoSpeech_StockEmpty { get => UiText.Get("DominoSpeech.StockEmpty"); }
	public static string DominoSpeech_LastTile(string name) { return UiText.Format("DominoSpeech.LastTile", ("name", name)); }
	public static string DominoSpeech_TeamNumber(int number) { return UiText.Format("DominoSpeech.TeamNumber", ("number", number)); }
	/// <summary>
	/// DominoSpeech_Gained("x", 10, 45) passes ("name", "x"), ("points", 10) and ("total", 45). The
	/// total is supplied by the caller, not worked out here.
	/// </summary>
	public static string DominoSpeech_Gained(string name, int points, int total) { return UiText.Format("DominoSpeech.Gained", ("name", name), ("points", points), ("total", total)); }
	public static string DominoSpeech_YourLastTile { get => UiText.Get("DominoSpeech.YourLastTile"); }
	public static string DominoSpeech_YourTeam { get => UiText.Get("DominoSpeech.YourTeam"); }
	public static string DominoSpeech_OtherTeam { get => UiText.Get("DominoSpeech.OtherTeam"); }
	/// <summary>
	/// This takes one string for names and passes it unchanged as the single ("names", names) pair.
	/// </summary>
	public static string DominoSpeech_TeamWon(string names) { return UiText.Format("DominoSpeech.TeamWon", ("names", names)); }
}
