/*
 * Gives the rest of the program named, typed access to interface text. Each property hands a fixed
 * key to UiText.Get, and each method hands a fixed key plus named values to UiText.Format. Nothing
 * is cached in L: every read of a property or call of a method performs a new lookup and returns
 * whatever UiText gives back at that moment. Each key is the member name with the underscore
 * turned into a dot. The keys are grouped by prefix: NinetyNineEntry, NinetyNineTable,
 * PlayingCard, NinetyNine, Farkle, FarkleScore, FarkleEntry, FarkleTable, FarkleDie and Splendor.
 */
namespace Alsatix.Localization;

public static partial class L
{
    /// <summary>
    /// Keys are string literals, so renaming this or any other member leaves its lookup key
    /// unchanged. The key matches the member name only by convention, as here, where
    /// NinetyNineEntry_Players reads "NinetyNineEntry.Players". Keep the two in step when adding
    /// members, or the name will mislead.
    /// </summary>
    public static string NinetyNineEntry_Players => UiText.Get("NinetyNineEntry.Players");
    /// <summary>
    /// Two, Three and Four are separate keys rather than one formatted count, so each player-count
    /// choice is its own piece of text. FarkleEntry repeats the same set under its own prefix, so
    /// editing one game's choices does not change the other's.
    /// </summary>
    public static string NinetyNineEntry_Two => UiText.Get("NinetyNineEntry.Two");
    public static string NinetyNineEntry_Three => UiText.Get("NinetyNineEntry.Three");
    public static string NinetyNineEntry_Four => UiText.Get("NinetyNineEntry.Four");
    /// <summary>
    /// The Speech member is a distinct key from Players, so its text can differ from the label's
    /// text without any change to callers.
    /// </summary>
    public static string NinetyNineEntry_PlayersSpeech => UiText.Get("NinetyNineEntry.PlayersSpeech");
    public static string NinetyNineEntry_Intro => UiText.Get("NinetyNineEntry.Intro");
    public static string NinetyNineEntry_Friends => UiText.Get("NinetyNineEntry.Friends");
    public static string NinetyNineEntry_Resume => UiText.Get("NinetyNineEntry.Resume");
    public static string NinetyNineEntry_NewPractice => UiText.Get("NinetyNineEntry.NewPractice");
    public static string NinetyNineEntry_NewTitle => UiText.Get("NinetyNineEntry.NewTitle");
    public static string NinetyNineEntry_Replace => UiText.Get("NinetyNineEntry.Replace");
    /// <summary>
    /// Yes and No exist under several prefixes (NinetyNineEntry, Farkle and FarkleEntry), each with
    /// its own key, so rewording one screen's answers leaves the others untouched.
    /// </summary>
    public static string NinetyNineEntry_Yes => UiText.Get("NinetyNineEntry.Yes");
    public static string NinetyNineEntry_No => UiText.Get("NinetyNineEntry.No");
    public static string NinetyNineEntry_Rules => UiText.Get("NinetyNineEntry.Rules");
    /// <summary>
    /// RestoreFailed, NoServer, Unsupported and CheckFailed are plain lookups that take no values.
    /// No exception detail or server reply can reach the text through these members.
    /// </summary>
    public static string NinetyNineEntry_RestoreFailed => UiText.Get("NinetyNineEntry.RestoreFailed");
    public static string NinetyNineEntry_NoServer => UiText.Get("NinetyNineEntry.NoServer");
    public static string NinetyNineEntry_Online => UiText.Get("NinetyNineEntry.Online");
    public static string NinetyNineEntry_Unsupported => UiText.Get("NinetyNineEntry.Unsupported");
    public static string NinetyNineEntry_CheckFailed => UiText.Get("NinetyNineEntry.CheckFailed");
    public static string NinetyNineEntry_RulesHeading => UiText.Get("NinetyNineEntry.RulesHeading");
    public static string NinetyNineEntry_RulesOrigin => UiText.Get("NinetyNineEntry.RulesOrigin");

    /// <summary>
    /// SaveFailed is keyed per table prefix: NinetyNineTable.SaveFailed here and
    /// FarkleTable.SaveFailed below are independent entries.
    /// </summary>
    public static string NinetyNineTable_SaveFailed => UiText.Get("NinetyNineTable.SaveFailed");

    public static string NinetyNineTable_Practice => UiText.Get("NinetyNineTable.Practice");
    public static string NinetyNineTable_Retry => UiText.Get("NinetyNineTable.Retry");
    public static string NinetyNineTable_Store => UiText.Get("NinetyNineTable.Store");
    public static string NinetyNineTable_Rules => UiText.Get("NinetyNineTable.Rules");
    public static string NinetyNineTable_PressRule => UiText.Get("NinetyNineTable.PressRule");
    public static string NinetyNineTable_Withdraw => UiText.Get("NinetyNineTable.Withdraw");
    public static string NinetyNineTable_Clockwise => UiText.Get("NinetyNineTable.Clockwise");
    public static string NinetyNineTable_Counterclockwise => UiText.Get("NinetyNineTable.Counterclockwise");
    public static string NinetyNineTable_Withdrawn => UiText.Get("NinetyNineTable.Withdrawn");
    public static string NinetyNineTable_Eliminated => UiText.Get("NinetyNineTable.Eliminated");
    public static string NinetyNineTable_ValueTitle => UiText.Get("NinetyNineTable.ValueTitle");
    public static string NinetyNineTable_Cancel => UiText.Get("NinetyNineTable.Cancel");
    /// <summary>
    /// Format-backed members pair a literal name with each argument. Here the literal "total", not
    /// the parameter name, is what reaches UiText.Format, so renaming the parameter changes
    /// nothing, but editing the literal does. Example: NinetyNineTable_Total(87) passes key
    /// "NinetyNineTable.Total" with the pair ("total", 87).
    /// </summary>
    public static string NinetyNineTable_Total(int total) =>
        UiText.Format("NinetyNineTable.Total", ("total", total));
    /// <summary>
    /// Same pattern with a single value. NinetyNineTable_Round(2) passes ("round", 2) under
    /// "NinetyNineTable.Round".
    /// </summary>
    public static string NinetyNineTable_Round(int round) =>
        UiText.Format("NinetyNineTable.Round", ("round", round));
    /// <summary>
    /// Two values travel as two named pairs. NinetyNineTable_Seat(3, 5) passes ("lives", 3) and
    /// ("cards", 5) under "NinetyNineTable.Seat".
    /// </summary>
    public static string NinetyNineTable_Seat(int lives, int cards) =>
        UiText.Format("NinetyNineTable.Seat", ("lives", lives), ("cards", cards));
    /// <summary>
    /// The effect arrives as text, not as a number. The string is forwarded unchanged as the
    /// "effect" value, so whatever wording the caller builds is inserted as is.
    /// </summary>
    public static string NinetyNineTable_PlayAction(string effect) =>
        UiText.Format("NinetyNineTable.PlayAction", ("effect", effect));

    /// <summary>
    /// The only PlayingCard key here, kept apart from the game prefixes so it is not tied to one
    /// game's screen.
    /// </summary>
    public static string PlayingCard_Selected => UiText.Get("PlayingCard.Selected");

    /// <summary>
    /// NinetyNine_Rules is a separate key from NinetyNineEntry_Rules and NinetyNineTable_Rules.
    /// Three different members, and three entries, carry rules-related text for this game.
    /// </summary>
    public static string NinetyNine_Rules => UiText.Get("NinetyNine.Rules");

    /// <summary>
    /// Farkle_Player(2) passes ("number", 2) under "Farkle.Player". Farkle_Bot, Farkle_DiePrefix
    /// and the Die members reuse the value name "number" with their own keys.
    /// </summary>
    public static string Farkle_Player(int number) =>
        UiText.Format("Farkle.Player", ("number", number));
    /// <summary>
    /// Both values are passed together, so one string can mention the minimum and what is still
    /// missing. Farkle_BankMinimum(300, 50) gives ("minimum", 300) and ("remaining", 50).
    /// </summary>
    public static string Farkle_BankMinimum(int minimum, int remaining) =>
        UiText.Format("Farkle.BankMinimum", ("minimum", minimum), ("remaining", remaining));
    public static string Farkle_CanBank(int points) =>
        UiText.Format("Farkle.CanBank", ("points", points));
    public static string Farkle_LostRoll(int points) =>
        UiText.Format("Farkle.LostRoll", ("points", points));
    public static string Farkle_Banked(int points) =>
        UiText.Format("Farkle.Banked", ("points", points));
    public static string Farkle_Kept(int points) =>
        UiText.Format("Farkle.Kept", ("points", points));
    /// <summary>
    /// Takes a name as text, forwarded unchanged as "name". The same value name is used by
    /// Farkle_BankedPlayer, Farkle_PlayerPoints and Farkle_SelfName.
    /// </summary>
    public static string Farkle_Turn(string name) =>
        UiText.Format("Farkle.Turn", ("name", name));
    /// <summary>
    /// The parameter order here is (target, points), while FarkleTable_Totals below takes (points,
    /// target). A positional call copied from one to the other would swap the values, which named
    /// arguments avoid. Farkle_StateTotals(1000, 450) passes ("target", 1000) and ("points", 450).
    /// </summary>
    public static string Farkle_StateTotals(int target, int points) =>
        UiText.Format("Farkle.StateTotals", ("target", target), ("points", points));
    public static string Farkle_DiePrefix(int number) =>
        UiText.Format("Farkle.DiePrefix", ("number", number));
    public static string Farkle_BankedPlayer(string name, int points) =>
        UiText.Format("Farkle.BankedPlayer", ("name", name), ("points", points));
    public static string Farkle_KeptGroup(int points) =>
        UiText.Format("Farkle.KeptGroup", ("points", points));
    public static string Farkle_LostTurn(int points) =>
        UiText.Format("Farkle.LostTurn", ("points", points));
    public static string Farkle_PlayerPoints(string name, int points) =>
        UiText.Format("Farkle.PlayerPoints", ("name", name), ("points", points));
    /// <summary>
    /// Same order as Farkle_StateTotals, target first, but a separate key, so the two totals lines
    /// can be worded differently.
    /// </summary>
    public static string Farkle_SummaryTotals(int target, int points) =>
        UiText.Format("Farkle.SummaryTotals", ("target", target), ("points", points));
    public static string Farkle_SelectedPoints(int points) =>
        UiText.Format("Farkle.SelectedPoints", ("points", points));
    /// <summary>
    /// Each die state has its own key: Hidden, Unrolled, Held and Value. Only Held and Value also
    /// carry the face. Farkle_DieHeld(4, 6) passes ("number", 4) and ("value", 6) under
    /// "Farkle.DieHeld".
    /// </summary>
    public static string Farkle_DieHidden(int number) =>
        UiText.Format("Farkle.DieHidden", ("number", number));
    public static string Farkle_DieUnrolled(int number) =>
        UiText.Format("Farkle.DieUnrolled", ("number", number));
    public static string Farkle_DieHeld(int number, int value) =>
        UiText.Format("Farkle.DieHeld", ("number", number), ("value", value));
    public static string Farkle_DieValue(int number, int value) =>
        UiText.Format("Farkle.DieValue", ("number", number), ("value", value));
    /// <summary>
    /// Same value name as Farkle_Player but a different key, so bot and player labels are separate
    /// entries.
    /// </summary>
    public static string Farkle_Bot(int number) =>
        UiText.Format("Farkle.Bot", ("number", number));
    public static string Farkle_SelfName(string name) =>
        UiText.Format("Farkle.SelfName", ("name", name));
    /// <summary>
    /// From here to Farkle_WithdrawalPending, every member is a plain lookup taking no values.
    /// </summary>
    public static string Farkle_RevealingOwn => UiText.Get("Farkle.RevealingOwn");
    public static string Farkle_Revealing => UiText.Get("Farkle.Revealing");
    public static string Farkle_GoldenRoll => UiText.Get("Farkle.GoldenRoll");
    public static string Farkle_RollPrefix => UiText.Get("Farkle.RollPrefix");
    public static string Farkle_SessionChanged => UiText.Get("Farkle.SessionChanged");
    public static string Farkle_Local => UiText.Get("Farkle.Local");
    public static string Farkle_Confirming => UiText.Get("Farkle.Confirming");
    public static string Farkle_Connected => UiText.Get("Farkle.Connected");
    public static string Farkle_Disconnected => UiText.Get("Farkle.Disconnected");
    public static string Farkle_Unavailable => UiText.Get("Farkle.Unavailable");
    public static string Farkle_Waiting => UiText.Get("Farkle.Waiting");
    public static string Farkle_Cancelled => UiText.Get("Farkle.Cancelled");
    public static string Farkle_Tied => UiText.Get("Farkle.Tied");
    public static string Farkle_Won => UiText.Get("Farkle.Won");
    public static string Farkle_WinnerStatus => UiText.Get("Farkle.WinnerStatus");
    public static string Farkle_WithdrawnStatus => UiText.Get("Farkle.WithdrawnStatus");
    public static string Farkle_YourRoll => UiText.Get("Farkle.YourRoll");
    public static string Farkle_ChooseRevealed => UiText.Get("Farkle.ChooseRevealed");
    public static string Farkle_ChooseGroup => UiText.Get("Farkle.ChooseGroup");
    public static string Farkle_BankOrRoll => UiText.Get("Farkle.BankOrRoll");
    public static string Farkle_RollSix => UiText.Get("Farkle.RollSix");
    public static string Farkle_SharedLead => UiText.Get("Farkle.SharedLead");
    public static string Farkle_Winner => UiText.Get("Farkle.Winner");
    /// <summary>
    /// Members named Prefix or Suffix only return their text. They join nothing themselves, so any
    /// combining with other strings is left to the caller.
    /// </summary>
    public static string Farkle_DicePrefix => UiText.Get("Farkle.DicePrefix");
    public static string Farkle_Soon => UiText.Get("Farkle.Soon");
    public static string Farkle_Unrolled => UiText.Get("Farkle.Unrolled");
    public static string Farkle_HeldSuffix => UiText.Get("Farkle.HeldSuffix");
    public static string Farkle_AvailableSuffix => UiText.Get("Farkle.AvailableSuffix");
    public static string Farkle_GroupsPrefix => UiText.Get("Farkle.GroupsPrefix");
    public static string Farkle_RolledGolden => UiText.Get("Farkle.RolledGolden");
    public static string Farkle_Rolled => UiText.Get("Farkle.Rolled");
    public static string Farkle_Withdrew => UiText.Get("Farkle.Withdrew");
    public static string Farkle_MoreReveal => UiText.Get("Farkle.MoreReveal");
    public static string Farkle_AllHeld => UiText.Get("Farkle.AllHeld");
    public static string Farkle_GroupsAppeared => UiText.Get("Farkle.GroupsAppeared");
    public static string Farkle_RevealDoneSuffix => UiText.Get("Farkle.RevealDoneSuffix");
    public static string Farkle_RevealDone => UiText.Get("Farkle.RevealDone");
    public static string Farkle_DieAppeared => UiText.Get("Farkle.DieAppeared");
    public static string Farkle_WithdrawnSuffix => UiText.Get("Farkle.WithdrawnSuffix");
    public static string Farkle_NotYourTurn => UiText.Get("Farkle.NotYourTurn");
    public static string Farkle_SelectionCleared => UiText.Get("Farkle.SelectionCleared");
    public static string Farkle_SelectionInvalid => UiText.Get("Farkle.SelectionInvalid");
    public static string Farkle_Within => UiText.Get("Farkle.Within");
    public static string Farkle_ChooseButtons => UiText.Get("Farkle.ChooseButtons");
    public static string Farkle_NoGroup => UiText.Get("Farkle.NoGroup");
    public static string Farkle_NotConfirmed => UiText.Get("Farkle.NotConfirmed");
    /// <summary>
    /// One Leave text per state (Practice, Waiting, Playing, Finished, Offline), each a separate
    /// key under the Farkle prefix. Splendor has its own matching set.
    /// </summary>
    public static string Farkle_LeaveTitle => UiText.Get("Farkle.LeaveTitle");
    public static string Farkle_LeavePractice => UiText.Get("Farkle.LeavePractice");
    public static string Farkle_LeaveWaiting => UiText.Get("Farkle.LeaveWaiting");
    public static string Farkle_LeavePlaying => UiText.Get("Farkle.LeavePlaying");
    public static string Farkle_LeaveFinished => UiText.Get("Farkle.LeaveFinished");
    public static string Farkle_LeaveOffline => UiText.Get("Farkle.LeaveOffline");
    public static string Farkle_Yes => UiText.Get("Farkle.Yes");
    public static string Farkle_No => UiText.Get("Farkle.No");
    public static string Farkle_WithdrawalPending => UiText.Get("Farkle.WithdrawalPending");
    /// <summary>
    /// Takes a group name as text and its points. FarkleScore_Group("x", 200) passes ("name", "x")
    /// and ("points", 200) under "FarkleScore.Group".
    /// </summary>
    public static string FarkleScore_Group(string name, int points) =>
        UiText.Format("FarkleScore.Group", ("name", name), ("points", points));
    /// <summary>
    /// The face is passed as a number, not as text. FarkleScore_Single(5) passes ("face", 5).
    /// </summary>
    public static string FarkleScore_Single(int face) =>
        UiText.Format("FarkleScore.Single", ("face", face));
    /// <summary>
    /// Unlike the int counts elsewhere, count and faces are strings here. Whatever text the caller
    /// supplies for each is forwarded unchanged as "count" and "faces".
    /// </summary>
    public static string FarkleScore_Matching(string count, string faces) =>
        UiText.Format("FarkleScore.Matching", ("count", count), ("faces", faces));
    /// <summary>
    /// Carries both ends of the run. FarkleScore_SmallStraight(1, 5) passes ("first", 1) and
    /// ("last", 5) under "FarkleScore.SmallStraight".
    /// </summary>
    public static string FarkleScore_SmallStraight(int first, int last) =>
        UiText.Format("FarkleScore.SmallStraight", ("first", first), ("last", last));
    /// <summary>
    /// Three to Six and Ones to Sixes are plain lookups with one key each, so they return text only
    /// and carry no numeric value.
    /// </summary>
    public static string FarkleScore_Three => UiText.Get("FarkleScore.Three");
    public static string FarkleScore_Four => UiText.Get("FarkleScore.Four");
    public static string FarkleScore_Five => UiText.Get("FarkleScore.Five");
    public static string FarkleScore_Six => UiText.Get("FarkleScore.Six");
    public static string FarkleScore_Ones => UiText.Get("FarkleScore.Ones");
    public static string FarkleScore_Twos => UiText.Get("FarkleScore.Twos");
    public static string FarkleScore_Threes => UiText.Get("FarkleScore.Threes");
    public static string FarkleScore_Fours => UiText.Get("FarkleScore.Fours");
    public static string FarkleScore_Fives => UiText.Get("FarkleScore.Fives");
    public static string FarkleScore_Sixes => UiText.Get("FarkleScore.Sixes");
    public static string FarkleScore_Straight => UiText.Get("FarkleScore.Straight");
    public static string FarkleScore_ThreePairs => UiText.Get("FarkleScore.ThreePairs");
    public static string FarkleScore_FourPair => UiText.Get("FarkleScore.FourPair");
    public static string FarkleScore_TwoTriples => UiText.Get("FarkleScore.TwoTriples");

    /// <summary>
    /// The FarkleEntry set repeats the NinetyNineEntry names under a separate prefix. It adds Name,
    /// Checking, Heading and the Target choices, which have no NinetyNineEntry counterpart here.
    /// </summary>
    public static string FarkleEntry_Name => UiText.Get("FarkleEntry.Name");
    public static string FarkleEntry_Checking => UiText.Get("FarkleEntry.Checking");
    public static string FarkleEntry_Heading => UiText.Get("FarkleEntry.Heading");
    public static string FarkleEntry_Players => UiText.Get("FarkleEntry.Players");
    public static string FarkleEntry_Two => UiText.Get("FarkleEntry.Two");
    public static string FarkleEntry_Three => UiText.Get("FarkleEntry.Three");
    public static string FarkleEntry_Four => UiText.Get("FarkleEntry.Four");
    public static string FarkleEntry_PlayersSpeech => UiText.Get("FarkleEntry.PlayersSpeech");
    public static string FarkleEntry_Target => UiText.Get("FarkleEntry.Target");
    /// <summary>
    /// The target choices pass no number to UiText, so these members carry no target value of their
    /// own. The numeric target used by the Totals members comes from their callers.
    /// </summary>
    public static string FarkleEntry_Thousand => UiText.Get("FarkleEntry.Thousand");
    public static string FarkleEntry_FifteenHundred => UiText.Get("FarkleEntry.FifteenHundred");
    public static string FarkleEntry_TwoThousand => UiText.Get("FarkleEntry.TwoThousand");
    public static string FarkleEntry_TargetSpeech => UiText.Get("FarkleEntry.TargetSpeech");
    public static string FarkleEntry_Intro => UiText.Get("FarkleEntry.Intro");
    public static string FarkleEntry_Friends => UiText.Get("FarkleEntry.Friends");
    public static string FarkleEntry_Resume => UiText.Get("FarkleEntry.Resume");
    public static string FarkleEntry_NewPractice => UiText.Get("FarkleEntry.NewPractice");
    public static string FarkleEntry_NewTitle => UiText.Get("FarkleEntry.NewTitle");
    public static string FarkleEntry_Replace => UiText.Get("FarkleEntry.Replace");
    public static string FarkleEntry_Yes => UiText.Get("FarkleEntry.Yes");
    public static string FarkleEntry_No => UiText.Get("FarkleEntry.No");
    public static string FarkleEntry_Rules => UiText.Get("FarkleEntry.Rules");
    public static string FarkleEntry_RestoreFailed => UiText.Get("FarkleEntry.RestoreFailed");
    public static string FarkleEntry_NoServer => UiText.Get("FarkleEntry.NoServer");
    public static string FarkleEntry_Online => UiText.Get("FarkleEntry.Online");
    public static string FarkleEntry_Unsupported => UiText.Get("FarkleEntry.Unsupported");
    public static string FarkleEntry_CheckFailed => UiText.Get("FarkleEntry.CheckFailed");
    public static string FarkleEntry_RulesHeading => UiText.Get("FarkleEntry.RulesHeading");
    public static string FarkleEntry_RulesOrigin => UiText.Get("FarkleEntry.RulesOrigin");

    /// <summary>
    /// The FarkleTable keys are separate from the Farkle keys even where names overlap. AllHeld,
    /// RollSix, Withdrawn and Rules each exist under both prefixes as distinct entries.
    /// </summary>
    public static string FarkleTable_Held => UiText.Get("FarkleTable.Held");
    public static string FarkleTable_SaveFailed => UiText.Get("FarkleTable.SaveFailed");
    public static string FarkleTable_Practice => UiText.Get("FarkleTable.Practice");
    public static string FarkleTable_Retry => UiText.Get("FarkleTable.Retry");
    public static string FarkleTable_Keep => UiText.Get("FarkleTable.Keep");
    public static string FarkleTable_Clear => UiText.Get("FarkleTable.Clear");
    public static string FarkleTable_Roll => UiText.Get("FarkleTable.Roll");
    public static string FarkleTable_Bank => UiText.Get("FarkleTable.Bank");
    public static string FarkleTable_Store => UiText.Get("FarkleTable.Store");
    public static string FarkleTable_Rules => UiText.Get("FarkleTable.Rules");
    public static string FarkleTable_Withdraw => UiText.Get("FarkleTable.Withdraw");
    public static string FarkleTable_NotScoring => UiText.Get("FarkleTable.NotScoring");
    public static string FarkleTable_ConfirmKeep => UiText.Get("FarkleTable.ConfirmKeep");
    /// <summary>
    /// RollSix and RollSixSpeech, and HotRoll and HotRollSpeech, are paired keys, so each Speech
    /// text can be changed alone.
    /// </summary>
    public static string FarkleTable_RollSix => UiText.Get("FarkleTable.RollSix");
    public static string FarkleTable_RollSixSpeech => UiText.Get("FarkleTable.RollSixSpeech");
    public static string FarkleTable_HotRoll => UiText.Get("FarkleTable.HotRoll");
    public static string FarkleTable_HotRollSpeech => UiText.Get("FarkleTable.HotRollSpeech");
    public static string FarkleTable_Withdrawn => UiText.Get("FarkleTable.Withdrawn");
    public static string FarkleTable_AllHeld => UiText.Get("FarkleTable.AllHeld");
    /// <summary>
    /// Order is (points, target), the reverse of Farkle_StateTotals. FarkleTable_Totals(450, 1000)
    /// passes ("points", 450) and ("target", 1000). TotalsSpeech takes the same order under its own
    /// key.
    /// </summary>
    public static string FarkleTable_Totals(int points, int target) =>
        UiText.Format("FarkleTable.Totals", ("points", points), ("target", target));
    public static string FarkleTable_TotalsSpeech(int points, int target) =>
        UiText.Format("FarkleTable.TotalsSpeech", ("points", points), ("target", target));
    public static string FarkleTable_Selection(int points) =>
        UiText.Format("FarkleTable.Selection", ("points", points));
    /// <summary>
    /// The points value is forwarded as given. NeedPoints does no subtraction, so any shortfall
    /// must already be worked out by the caller.
    /// </summary>
    public static string FarkleTable_NeedPoints(int points) =>
        UiText.Format("FarkleTable.NeedPoints", ("points", points));
    public static string FarkleTable_Lost(int points) =>
        UiText.Format("FarkleTable.Lost", ("points", points));
    public static string FarkleTable_KeepPoints(int points) =>
        UiText.Format("FarkleTable.KeepPoints", ("points", points));
    public static string FarkleTable_KeepSpeech(int points) =>
        UiText.Format("FarkleTable.KeepSpeech", ("points", points));
    public static string FarkleTable_BankPoints(int points) =>
        UiText.Format("FarkleTable.BankPoints", ("points", points));
    public static string FarkleTable_BankSpeech(int points) =>
        UiText.Format("FarkleTable.BankSpeech", ("points", points));
    /// <summary>
    /// Risk and RiskSpeech both take a count, not points. FarkleTable_Risk(3) passes ("count", 3).
    /// </summary>
    public static string FarkleTable_Risk(int count) =>
        UiText.Format("FarkleTable.Risk", ("count", count));
    public static string FarkleTable_RiskSpeech(int count) =>
        UiText.Format("FarkleTable.RiskSpeech", ("count", count));
    public static string FarkleTable_Points(int points) =>
        UiText.Format("FarkleTable.Points", ("points", points));
    /// <summary>
    /// Takes the group as text, forwarded unchanged as "group", so it can carry a string built
    /// elsewhere.
    /// </summary>
    public static string FarkleTable_KeepGroup(string group) =>
        UiText.Format("FarkleTable.KeepGroup", ("group", group));

    /// <summary>
    /// The FarkleDie keys are separate from the Farkle die members above: FarkleDie_Held and
    /// Farkle_HeldSuffix, for example, read different entries.
    /// </summary>
    public static string FarkleDie_Held => UiText.Get("FarkleDie.Held");
    public static string FarkleDie_Selected => UiText.Get("FarkleDie.Selected");
    public static string FarkleDie_Ready => UiText.Get("FarkleDie.Ready");
    public static string FarkleDie_Choose => UiText.Get("FarkleDie.Choose");
    public static string FarkleDie_Soon => UiText.Get("FarkleDie.Soon");
    public static string FarkleDie_Unrolled => UiText.Get("FarkleDie.Unrolled");
    public static string FarkleDie_HeldSuffix => UiText.Get("FarkleDie.HeldSuffix");
    public static string FarkleDie_SelectedSuffix => UiText.Get("FarkleDie.SelectedSuffix");

    /// <summary>
    /// Farkle_Rules is a separate key from FarkleEntry_Rules and FarkleTable_Rules, just as
    /// NinetyNine_Rules is for its game.
    /// </summary>
    public static string Farkle_Rules => UiText.Get("Farkle.Rules");
    /// <summary>
    /// Takes faces as text, forwarded unchanged as "faces". This matches the faces value of
    /// FarkleScore_Matching but uses its own key.
    /// </summary>
    public static string FarkleScore_Pair(string faces) =>
        UiText.Format("FarkleScore.Pair", ("faces", faces));

    /// <summary>
    /// The Splendor block uses the same member names as the Farkle session and status members but
    /// its own keys. Each game's wording can differ, and changing one set never alters the other.
    /// </summary>
    public static string Splendor_SessionChanged => UiText.Get("Splendor.SessionChanged");
    public static string Splendor_Local => UiText.Get("Splendor.Local");
    public static string Splendor_Confirming => UiText.Get("Splendor.Confirming");
    public static string Splendor_Connected => UiText.Get("Splendor.Connected");
    public static string Splendor_Disconnected => UiText.Get("Splendor.Disconnected");
    public static string Splendor_Unavailable => UiText.Get("Splendor.Unavailable");
    public static string Splendor_Waiting => UiText.Get("Splendor.Waiting");
    public static string Splendor_Cancelled => UiText.Get("Splendor.Cancelled");
    public static string Splendor_Tied => UiText.Get("Splendor.Tied");
    public static string Splendor_Won => UiText.Get("Splendor.Won");
    public static string Splendor_WinnerStatus => UiText.Get("Splendor.WinnerStatus");
    public static string Splendor_WithdrawnStatus => UiText.Get("Splendor.WithdrawnStatus");
    public static string Splendor_SharedLead => UiText.Get("Splendor.SharedLead");
    public static string Splendor_Winner => UiText.Get("Splendor.Winner");
    public static string Splendor_WithdrawnSuffix => UiText.Get("Splendor.WithdrawnSuffix");
    public static string Splendor_NotConfirmed => UiText.Get("Splendor.NotConfirmed");
    /// <summary>
    /// One Leave text per state, mirroring the Farkle set. All of these are plain lookups that take
    /// no values.
    /// </summary>
    public static string Splendor_LeaveTitle => UiText.Get("Splendor.LeaveTitle");
    public static string Splendor_LeavePractice => UiText.Get("Splendor.LeavePractice");
    public static string Splendor_LeaveWaiting => UiText.Get("Splendor.LeaveWaiting");
    public static string Splendor_LeavePlaying => UiText.Get("Splendor.LeavePlaying");
    public static string Splendor_LeaveFinished => UiText.Get("Splendor.LeaveFinished");
    public static string Splendor_LeaveOffline => UiText.Get("Splendor.LeaveOffline");
}
