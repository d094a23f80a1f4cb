/*
 * Exposes the text for the lounge game panels as static members of L, each a thin wrapper that
 * hands one fixed dotted key to UiText. Entries without arguments are read-only properties that
 * call UiText.Get. Entries with arguments are methods that call UiText.Format with the key and one
 * (name, value) pair per parameter, the name taken from nameof so it always equals the parameter's
 * own name. Nothing is cached or stored, so every read goes back to UiText and returns whatever it
 * yields at that moment. Each key is the member name with its underscore turned into a dot, so a
 * member and its key can be found from each other.
 */
namespace Alsatix.Localization;

public static partial class L
{
    /// <summary>
    /// This is a property, not a field. Its =&gt; body runs UiText.Get on every read, so two reads
    /// can differ if UiText's result changes between them. A caller that needs a stable value
    /// should keep the returned string itself.
    /// </summary>
    public static string LoungeGuess_Solved => UiText.Get("LoungeGuess.Solved");
    public static string LoungeGuess_WinnerPrefix => UiText.Get("LoungeGuess.WinnerPrefix");
    public static string LoungeGuess_TiePrefix => UiText.Get("LoungeGuess.TiePrefix");
    public static string LoungeGuess_NoPoints => UiText.Get("LoungeGuess.NoPoints");
    public static string LoungeGuess_TooFew => UiText.Get("LoungeGuess.TooFew");
    public static string LoungeGuess_Expired => UiText.Get("LoungeGuess.Expired");
    public static string LoungeGuess_Cancelled => UiText.Get("LoungeGuess.Cancelled");
    public static string LoungeGuess_WaitUpdate => UiText.Get("LoungeGuess.WaitUpdate");
    public static string LoungeGuess_Wrong => UiText.Get("LoungeGuess.Wrong");
    public static string LoungeGuess_Opened => UiText.Get("LoungeGuess.Opened");

    /// <summary>
    /// Both counts pass through unchanged, with no check that count is at most limit or that either
    /// is positive, so (9, 8) or (0, 0) reaches UiText.Format as given. For count 3 and limit 8 the
    /// pairs sent are ("count", 3) and ("limit", 8).
    /// </summary>
    public static string LoungeGuess_Registration(int count, int limit)
        => UiText.Format("LoungeGuess.Registration", (nameof(count), count), (nameof(limit), limit));

    /// <summary>
    /// The pairs are named, so swapping the arguments at a call site would send ("turn", total).
    /// Wrong numbers would then appear without any error being raised here.
    /// </summary>
    public static string LoungeGuess_Turn(int turn, int total)
        => UiText.Format("LoungeGuess.Turn", (nameof(turn), turn), (nameof(total), total));

    /// <summary>
    /// The seat arrives as text, unlike LoungeBombPanel_Seat, which takes an int, so any formatting
    /// of the seat happens before this call.
    /// </summary>
    public static string LoungeGuess_Seat(string seat)
        => UiText.Format("LoungeGuess.Seat", (nameof(seat), seat));

    /// <summary>
    /// The name is forwarded as given, with no null or empty check. Whatever a null or empty name
    /// produces is decided by UiText.Format alone.
    /// </summary>
    public static string LoungeGuess_Describer(string name)
        => UiText.Format("LoungeGuess.Describer", (nameof(name), name));

    /// <summary>
    /// There is no sign or range rule on points here, so zero and negative values are passed as
    /// they are.
    /// </summary>
    public static string LoungeGuess_Correct(int points)
        => UiText.Format("LoungeGuess.Correct", (nameof(points), points));

    /// <summary>
    /// The clue text is sent as the value of the "text" pair and is never used as a key. Its
    /// content is therefore not looked up in UiText.
    /// </summary>
    public static string LoungeGuess_Clue(string text)
        => UiText.Format("LoungeGuess.Clue", (nameof(text), text));

    /// <summary>
    /// Because nameof is used, renaming name or points also renames the pair sent to UiText.Format.
    /// Any rename must be matched wherever UiText expects that pair name.
    /// </summary>
    public static string LoungeGuess_Points(string name, int points)
        => UiText.Format("LoungeGuess.Points", (nameof(name), name), (nameof(points), points));

    /// <summary>
    /// The Guess leave message carries only the name, whereas LoungeSpy_Left below also carries a
    /// role.
    /// </summary>
    public static string LoungeGuess_Left(string name)
        => UiText.Format("LoungeGuess.Left", (nameof(name), name));


    /// <summary>
    /// The Spy entries repeat the Guess pattern under the "LoungeSpy." prefix. The two groups use
    /// separate keys even where the member suffixes match, as with Seat, Registration and Left.
    /// </summary>
    public static string LoungeSpy_Seat(string seat)
        => UiText.Format("LoungeSpy.Seat", (nameof(seat), seat));

    public static string LoungeSpy_Registration(int count, int limit)
        => UiText.Format("LoungeSpy.Registration", (nameof(count), count), (nameof(limit), limit));

    /// <summary>
    /// Only the round number is passed. LoungeSpy_RoundResult sends the same single "round" pair
    /// under a different key.
    /// </summary>
    public static string LoungeSpy_Round(int round)
        => UiText.Format("LoungeSpy.Round", (nameof(round), round));

    public static string LoungeSpy_DescriptionTurn(string name)
        => UiText.Format("LoungeSpy.DescriptionTurn", (nameof(name), name));

    public static string LoungeSpy_RoundResult(int round)
        => UiText.Format("LoungeSpy.RoundResult", (nameof(round), round));

    /// <summary>
    /// The role is a free string. The LoungeSpy_Spy, LoungeSpy_Citizen and LoungeSpy_Hidden
    /// properties below return strings a caller can pass here, but this method does not limit role
    /// to them.
    /// </summary>
    public static string LoungeSpy_Eliminated(string name, string role)
        => UiText.Format("LoungeSpy.Eliminated", (nameof(name), name), (nameof(role), role));

    /// <summary>
    /// Two string pairs are sent, name then text, in the same order as the parameters.
    /// </summary>
    public static string LoungeSpy_Description(string name, string text)
        => UiText.Format("LoungeSpy.Description", (nameof(name), name), (nameof(text), text));

    /// <summary>
    /// This takes the same parameters and pair names as LoungeSpy_Eliminated and differs only in
    /// its key.
    /// </summary>
    public static string LoungeSpy_Left(string name, string role)
        => UiText.Format("LoungeSpy.Left", (nameof(name), name), (nameof(role), role));

    /// <summary>
    /// The fixed Spy labels start here. Each one is fetched on every access, so reading
    /// LoungeSpy_Spy inside a loop calls UiText.Get once per iteration.
    /// </summary>
    public static string LoungeSpy_Spy => UiText.Get("LoungeSpy.Spy");
    public static string LoungeSpy_Citizen => UiText.Get("LoungeSpy.Citizen");
    public static string LoungeSpy_Hidden => UiText.Get("LoungeSpy.Hidden");
    public static string LoungeSpy_Member => UiText.Get("LoungeSpy.Member");
    public static string LoungeSpy_YourDescription => UiText.Get("LoungeSpy.YourDescription");
    public static string LoungeSpy_ChooseVote => UiText.Get("LoungeSpy.ChooseVote");
    public static string LoungeSpy_VoteRecorded => UiText.Get("LoungeSpy.VoteRecorded");
    public static string LoungeSpy_Runoff => UiText.Get("LoungeSpy.Runoff");
    public static string LoungeSpy_YourWordDescription => UiText.Get("LoungeSpy.YourWordDescription");
    public static string LoungeSpy_RunoffVoting => UiText.Get("LoungeSpy.RunoffVoting");
    public static string LoungeSpy_Voting => UiText.Get("LoungeSpy.Voting");
    public static string LoungeSpy_ChooseSuspect => UiText.Get("LoungeSpy.ChooseSuspect");
    public static string LoungeSpy_CitizensWin => UiText.Get("LoungeSpy.CitizensWin");
    public static string LoungeSpy_SpiesWin => UiText.Get("LoungeSpy.SpiesWin");
    public static string LoungeSpy_Draw => UiText.Get("LoungeSpy.Draw");
    public static string LoungeSpy_Expired => UiText.Get("LoungeSpy.Expired");
    public static string LoungeSpy_Cancelled => UiText.Get("LoungeSpy.Cancelled");
    public static string LoungeSpy_WaitUpdate => UiText.Get("LoungeSpy.WaitUpdate");
    public static string LoungeSpy_Tied => UiText.Get("LoungeSpy.Tied");
    public static string LoungeSpy_Opened => UiText.Get("LoungeSpy.Opened");
    public static string LoungeSpy_Wait => UiText.Get("LoungeSpy.Wait");


    /// <summary>
    /// The tic-tac-toe entries use the full "LoungeTicTacToePanel." prefix, so their keys stay
    /// apart from shorter game prefixes such as "LoungeGuess.". Shared suffixes like StopAll
    /// therefore map to different keys for each panel.
    /// </summary>
    public static string LoungeTicTacToePanel_Join => UiText.Get("LoungeTicTacToePanel.Join");
    public static string LoungeTicTacToePanel_CancelRegistration => UiText.Get("LoungeTicTacToePanel.CancelRegistration");
    public static string LoungeTicTacToePanel_Begin => UiText.Get("LoungeTicTacToePanel.Begin");
    public static string LoungeTicTacToePanel_New => UiText.Get("LoungeTicTacToePanel.New");
    public static string LoungeTicTacToePanel_StopAll => UiText.Get("LoungeTicTacToePanel.StopAll");
    public static string LoungeTicTacToePanel_Rules => UiText.Get("LoungeTicTacToePanel.Rules");
    public static string LoungeTicTacToePanel_Refresh => UiText.Get("LoungeTicTacToePanel.Refresh");
    public static string LoungeTicTacToePanel_YourTurn => UiText.Get("LoungeTicTacToePanel.YourTurn");
    public static string LoungeTicTacToePanel_OpponentTurn => UiText.Get("LoungeTicTacToePanel.OpponentTurn");
    public static string LoungeTicTacToePanel_CurrentTurn => UiText.Get("LoungeTicTacToePanel.CurrentTurn");
    public static string LoungeTicTacToePanel_WaitServer => UiText.Get("LoungeTicTacToePanel.WaitServer");
    /// <summary>
    /// The X and O marks come from UiText like any other label rather than being literal
    /// characters. What a board cell shows is whatever these two keys return.
    /// </summary>
    public static string LoungeTicTacToePanel_X => UiText.Get("LoungeTicTacToePanel.X");
    public static string LoungeTicTacToePanel_O => UiText.Get("LoungeTicTacToePanel.O");
    public static string LoungeTicTacToePanel_SelectRegistered => UiText.Get("LoungeTicTacToePanel.SelectRegistered");
    public static string LoungeTicTacToePanel_Occupied => UiText.Get("LoungeTicTacToePanel.Occupied");
    public static string LoungeTicTacToePanel_PlaceHint => UiText.Get("LoungeTicTacToePanel.PlaceHint");
    public static string LoungeTicTacToePanel_Inspect => UiText.Get("LoungeTicTacToePanel.Inspect");
    public static string LoungeTicTacToePanel_WithdrawRound => UiText.Get("LoungeTicTacToePanel.WithdrawRound");
    public static string LoungeTicTacToePanel_Title => UiText.Get("LoungeTicTacToePanel.Title");
    public static string LoungeTicTacToePanel_BeginTitle => UiText.Get("LoungeTicTacToePanel.BeginTitle");
    public static string LoungeTicTacToePanel_BeginConfirm => UiText.Get("LoungeTicTacToePanel.BeginConfirm");
    public static string LoungeTicTacToePanel_CancelTitle => UiText.Get("LoungeTicTacToePanel.CancelTitle");
    public static string LoungeTicTacToePanel_CancelConfirm => UiText.Get("LoungeTicTacToePanel.CancelConfirm");
    public static string LoungeTicTacToePanel_CancelGame => UiText.Get("LoungeTicTacToePanel.CancelGame");
    public static string LoungeTicTacToePanel_WithdrawTitle => UiText.Get("LoungeTicTacToePanel.WithdrawTitle");
    public static string LoungeTicTacToePanel_WithdrawConfirm => UiText.Get("LoungeTicTacToePanel.WithdrawConfirm");
    public static string LoungeTicTacToePanel_Withdraw => UiText.Get("LoungeTicTacToePanel.Withdraw");

    /// <summary>
    /// Seconds is passed unchanged, with no split into minutes and no clamping, so 90 goes in as
    /// ("seconds", 90).
    /// </summary>
    public static string LoungeTicTacToePanel_Seconds(int seconds)
        => UiText.Format("LoungeTicTacToePanel.Seconds", (nameof(seconds), seconds));

    public static string LoungeTicTacToePanel_Organizer(string name)
        => UiText.Format("LoungeTicTacToePanel.Organizer", (nameof(name), name));

    /// <summary>
    /// The number is forwarded as is, so whether players are counted from 0 or 1 is settled by the
    /// caller.
    /// </summary>
    public static string LoungeTicTacToePanel_Player(int number)
        => UiText.Format("LoungeTicTacToePanel.Player", (nameof(number), number));

    /// <summary>
    /// This sends the same single "number" pair as LoungeTicTacToePanel_Player, but under a
    /// different key.
    /// </summary>
    public static string LoungeTicTacToePanel_SelectPlayer(int number)
        => UiText.Format("LoungeTicTacToePanel.SelectPlayer", (nameof(number), number));


    /// <summary>
    /// The dice panel labels are read-only properties that hold no state of their own.
    /// </summary>
    public static string LoungeDicePanel_FirstFree => UiText.Get("LoungeDicePanel.FirstFree");
    public static string LoungeDicePanel_Open => UiText.Get("LoungeDicePanel.Open");
    public static string LoungeDicePanel_StopAll => UiText.Get("LoungeDicePanel.StopAll");
    public static string LoungeDicePanel_RulesTitle => UiText.Get("LoungeDicePanel.RulesTitle");
    public static string LoungeDicePanel_RyvoRules => UiText.Get("LoungeDicePanel.RyvoRules");
    public static string LoungeDicePanel_RulesVariants => UiText.Get("LoungeDicePanel.RulesVariants");
    public static string LoungeDicePanel_RulesCost => UiText.Get("LoungeDicePanel.RulesCost");
    public static string LoungeDicePanel_RulesResult => UiText.Get("LoungeDicePanel.RulesResult");
    public static string LoungeDicePanel_Understood => UiText.Get("LoungeDicePanel.Understood");
    public static string LoungeDicePanel_Refresh => UiText.Get("LoungeDicePanel.Refresh");
    public static string LoungeDicePanel_FreeRoll => UiText.Get("LoungeDicePanel.FreeRoll");
    public static string LoungeDicePanel_FreeSuffix => UiText.Get("LoungeDicePanel.FreeSuffix");
    public static string LoungeDicePanel_FirstFreeSpeech => UiText.Get("LoungeDicePanel.FirstFreeSpeech");
    public static string LoungeDicePanel_ConfirmTitle => UiText.Get("LoungeDicePanel.ConfirmTitle");
    public static string LoungeDicePanel_Roll => UiText.Get("LoungeDicePanel.Roll");
    public static string LoungeDicePanel_StopTitle => UiText.Get("LoungeDicePanel.StopTitle");
    public static string LoungeDicePanel_StopConfirm => UiText.Get("LoungeDicePanel.StopConfirm");
    public static string LoungeDicePanel_Stop => UiText.Get("LoungeDicePanel.Stop");

    /// <summary>
    /// The cost arrives as a string, so any number formatting or rounding is done before this call
    /// and is not redone here.
    /// </summary>
    public static string LoungeDicePanel_Cost(string cost)
        => UiText.Format("LoungeDicePanel.Cost", (nameof(cost), cost));

    /// <summary>
    /// CostSuffix and NextCost take the same already formatted cost string and differ only in their
    /// keys.
    /// </summary>
    public static string LoungeDicePanel_CostSuffix(string cost)
        => UiText.Format("LoungeDicePanel.CostSuffix", (nameof(cost), cost));

    public static string LoungeDicePanel_NextCost(string cost)
        => UiText.Format("LoungeDicePanel.NextCost", (nameof(cost), cost));

    /// <summary>
    /// The cost and variant strings are both free text, sent as two pairs. For example, ("5",
    /// "double") sends ("cost", "5") and ("variant", "double").
    /// </summary>
    public static string LoungeDicePanel_Confirm(string cost, string variant)
        => UiText.Format("LoungeDicePanel.Confirm", (nameof(cost), cost), (nameof(variant), variant));

    /// <summary>
    /// Most Bomb member names are mirrored one for one in the Crocodile block that follows, each
    /// under its own prefix. Changing the text behind one panel's key leaves the other panel's keys
    /// untouched.
    /// </summary>
    public static string LoungeBombPanel_Join => UiText.Get("LoungeBombPanel.Join");
    public static string LoungeBombPanel_CancelRegistration => UiText.Get("LoungeBombPanel.CancelRegistration");
    public static string LoungeBombPanel_BeginRound => UiText.Get("LoungeBombPanel.BeginRound");
    public static string LoungeBombPanel_Begin => UiText.Get("LoungeBombPanel.Begin");
    public static string LoungeBombPanel_Leave => UiText.Get("LoungeBombPanel.Leave");
    public static string LoungeBombPanel_Register => UiText.Get("LoungeBombPanel.Register");
    public static string LoungeBombPanel_StopAll => UiText.Get("LoungeBombPanel.StopAll");
    public static string LoungeBombPanel_Cancel => UiText.Get("LoungeBombPanel.Cancel");
    public static string LoungeBombPanel_Understood => UiText.Get("LoungeBombPanel.Understood");
    public static string LoungeBombPanel_Refresh => UiText.Get("LoungeBombPanel.Refresh");
    public static string LoungeBombPanel_Withdraw => UiText.Get("LoungeBombPanel.Withdraw");
    public static string LoungeBombPanel_Lost => UiText.Get("LoungeBombPanel.Lost");

    /// <summary>
    /// Minutes and seconds arrive already split, and nothing carries over here, so (1, 75) is sent
    /// as is rather than as (2, 15). Callers must pass the remainder as seconds; 125 total seconds
    /// becomes (2, 5).
    /// </summary>
    public static string LoungeBombPanel_RegistrationTime(int minutes, int seconds)
        => UiText.Format("LoungeBombPanel.RegistrationTime", (nameof(minutes), minutes), (nameof(seconds), seconds));

    /// <summary>
    /// The Crocodile registration and control labels are named in parallel with the Bomb entries
    /// above.
    /// </summary>
    public static string LoungeCrocodilePanel_Join => UiText.Get("LoungeCrocodilePanel.Join");
    public static string LoungeCrocodilePanel_CancelRegistration => UiText.Get("LoungeCrocodilePanel.CancelRegistration");
    public static string LoungeCrocodilePanel_BeginRound => UiText.Get("LoungeCrocodilePanel.BeginRound");
    public static string LoungeCrocodilePanel_Begin => UiText.Get("LoungeCrocodilePanel.Begin");
    public static string LoungeCrocodilePanel_Leave => UiText.Get("LoungeCrocodilePanel.Leave");
    public static string LoungeCrocodilePanel_Register => UiText.Get("LoungeCrocodilePanel.Register");
    public static string LoungeCrocodilePanel_StopAll => UiText.Get("LoungeCrocodilePanel.StopAll");
    public static string LoungeCrocodilePanel_Cancel => UiText.Get("LoungeCrocodilePanel.Cancel");
    public static string LoungeCrocodilePanel_Understood => UiText.Get("LoungeCrocodilePanel.Understood");
    public static string LoungeCrocodilePanel_Refresh => UiText.Get("LoungeCrocodilePanel.Refresh");
    public static string LoungeCrocodilePanel_Withdraw => UiText.Get("LoungeCrocodilePanel.Withdraw");
    public static string LoungeCrocodilePanel_Lost => UiText.Get("LoungeCrocodilePanel.Lost");

    /// <summary>
    /// This follows the same minutes-and-seconds rule as LoungeBombPanel_RegistrationTime, under
    /// the Crocodile key.
    /// </summary>
    public static string LoungeCrocodilePanel_RegistrationTime(int minutes, int seconds)
        => UiText.Format("LoungeCrocodilePanel.RegistrationTime", (nameof(minutes), minutes), (nameof(seconds), seconds));

    /// <summary>
    /// This is a second run of Bomb entries. Placing them after the Crocodile block changes
    /// nothing, since member order in a class has no effect and each member's key is fixed.
    /// </summary>
    public static string LoungeBombPanel_SeatHint => UiText.Get("LoungeBombPanel.SeatHint");
    public static string LoungeBombPanel_LeaveTitle => UiText.Get("LoungeBombPanel.LeaveTitle");
    public static string LoungeBombPanel_LeaveConfirm => UiText.Get("LoungeBombPanel.LeaveConfirm");
    public static string LoungeBombPanel_BeginTitle => UiText.Get("LoungeBombPanel.BeginTitle");
    public static string LoungeBombPanel_BeginConfirm => UiText.Get("LoungeBombPanel.BeginConfirm");
    public static string LoungeBombPanel_CancelTitle => UiText.Get("LoungeBombPanel.CancelTitle");
    public static string LoungeBombPanel_CancelConfirm => UiText.Get("LoungeBombPanel.CancelConfirm");
    public static string LoungeBombPanel_Rules => UiText.Get("LoungeBombPanel.Rules");
    public static string LoungeBombPanel_RyvoRules => UiText.Get("LoungeBombPanel.RyvoRules");
    public static string LoungeBombPanel_RulesJoin => UiText.Get("LoungeBombPanel.RulesJoin");
    public static string LoungeBombPanel_RulesFuse => UiText.Get("LoungeBombPanel.RulesFuse");
    public static string LoungeBombPanel_RulesPass => UiText.Get("LoungeBombPanel.RulesPass");
    public static string LoungeBombPanel_RulesLeave => UiText.Get("LoungeBombPanel.RulesLeave");
    public static string LoungeBombPanel_RulesInput => UiText.Get("LoungeBombPanel.RulesInput");
    public static string LoungeBombPanel_Ready => UiText.Get("LoungeBombPanel.Ready");
    public static string LoungeBombPanel_HiddenFuse => UiText.Get("LoungeBombPanel.HiddenFuse");
    public static string LoungeBombPanel_HoldingHint => UiText.Get("LoungeBombPanel.HoldingHint");
    public static string LoungeBombPanel_WaitingHint => UiText.Get("LoungeBombPanel.WaitingHint");
    public static string LoungeBombPanel_IntroHint => UiText.Get("LoungeBombPanel.IntroHint");
    public static string LoungeBombPanel_Left => UiText.Get("LoungeBombPanel.Left");
    public static string LoungeBombPanel_Holder => UiText.Get("LoungeBombPanel.Holder");
    public static string LoungeBombPanel_PassTo => UiText.Get("LoungeBombPanel.PassTo");
    public static string LoungeBombPanel_PassHint => UiText.Get("LoungeBombPanel.PassHint");
    public static string LoungeBombPanel_Inspect => UiText.Get("LoungeBombPanel.Inspect");
    public static string LoungeBombPanel_Waiting => UiText.Get("LoungeBombPanel.Waiting");
    public static string LoungeBombPanel_Title => UiText.Get("LoungeBombPanel.Title");

    /// <summary>
    /// Cooldown and CooldownSpeech take the same seconds value under different keys. A caller that
    /// both shows and speaks one countdown passes the same number to each.
    /// </summary>
    public static string LoungeBombPanel_Cooldown(int seconds)
        => UiText.Format("LoungeBombPanel.Cooldown", (nameof(seconds), seconds));

    /// <summary>
    /// The seat is an int here, while LoungeGuess_Seat and LoungeSpy_Seat take a string.
    /// </summary>
    public static string LoungeBombPanel_Seat(int seat)
        => UiText.Format("LoungeBombPanel.Seat", (nameof(seat), seat));

    public static string LoungeBombPanel_CooldownSpeech(int seconds)
        => UiText.Format("LoungeBombPanel.CooldownSpeech", (nameof(seconds), seconds));

    /// <summary>
    /// These Crocodile entries continue the names begun above and mirror the second Bomb run.
    /// </summary>
    public static string LoungeCrocodilePanel_LeaveTitle => UiText.Get("LoungeCrocodilePanel.LeaveTitle");
    public static string LoungeCrocodilePanel_LeaveConfirm => UiText.Get("LoungeCrocodilePanel.LeaveConfirm");
    public static string LoungeCrocodilePanel_BeginTitle => UiText.Get("LoungeCrocodilePanel.BeginTitle");
    public static string LoungeCrocodilePanel_BeginConfirm => UiText.Get("LoungeCrocodilePanel.BeginConfirm");
    public static string LoungeCrocodilePanel_CancelTitle => UiText.Get("LoungeCrocodilePanel.CancelTitle");
    public static string LoungeCrocodilePanel_CancelConfirm => UiText.Get("LoungeCrocodilePanel.CancelConfirm");
    public static string LoungeCrocodilePanel_Rules => UiText.Get("LoungeCrocodilePanel.Rules");
    public static string LoungeCrocodilePanel_RyvoRules => UiText.Get("LoungeCrocodilePanel.RyvoRules");
    public static string LoungeCrocodilePanel_RulesJoin => UiText.Get("LoungeCrocodilePanel.RulesJoin");
    public static string LoungeCrocodilePanel_RulesTeeth => UiText.Get("LoungeCrocodilePanel.RulesTeeth");
    public static string LoungeCrocodilePanel_RulesTime => UiText.Get("LoungeCrocodilePanel.RulesTime");
    public static string LoungeCrocodilePanel_RulesLeave => UiText.Get("LoungeCrocodilePanel.RulesLeave");
    public static string LoungeCrocodilePanel_RulesInput => UiText.Get("LoungeCrocodilePanel.RulesInput");
    public static string LoungeCrocodilePanel_Resolving => UiText.Get("LoungeCrocodilePanel.Resolving");
    public static string LoungeCrocodilePanel_MouthClosed => UiText.Get("LoungeCrocodilePanel.MouthClosed");
    public static string LoungeCrocodilePanel_PressHint => UiText.Get("LoungeCrocodilePanel.PressHint");
    public static string LoungeCrocodilePanel_Inspect => UiText.Get("LoungeCrocodilePanel.Inspect");
    public static string LoungeCrocodilePanel_Left => UiText.Get("LoungeCrocodilePanel.Left");
    public static string LoungeCrocodilePanel_CurrentPlayer => UiText.Get("LoungeCrocodilePanel.CurrentPlayer");
    public static string LoungeCrocodilePanel_Participant => UiText.Get("LoungeCrocodilePanel.Participant");
    public static string LoungeCrocodilePanel_Title => UiText.Get("LoungeCrocodilePanel.Title");

    /// <summary>
    /// Only seconds are sent, unchanged, under the Crocodile key; this is separate from
    /// LoungeTicTacToePanel_Seconds.
    /// </summary>
    public static string LoungeCrocodilePanel_Seconds(int seconds)
        => UiText.Format("LoungeCrocodilePanel.Seconds", (nameof(seconds), seconds));

    /// <summary>
    /// The same split-time rule applies as for the registration times: minutes and seconds are
    /// forwarded separately and never normalised here.
    /// </summary>
    public static string LoungeCrocodilePanel_TimeLimit(int minutes, int seconds)
        => UiText.Format("LoungeCrocodilePanel.TimeLimit", (nameof(minutes), minutes), (nameof(seconds), seconds));

    /// <summary>
    /// The count is passed unchanged, so zero reaches UiText.Format like any other value.
    /// </summary>
    public static string LoungeCrocodilePanel_TeethLeft(int count)
        => UiText.Format("LoungeCrocodilePanel.TeethLeft", (nameof(count), count));

    /// <summary>
    /// The Surprise entries use two prefixes: "LoungeSurprise." for the properties and the first
    /// four methods, and "LoungeSurprisePanel." for the last four methods.
    /// </summary>
    public static string LoungeSurprise_Hidden => UiText.Get("LoungeSurprise.Hidden");
    public static string LoungeSurprise_Empty => UiText.Get("LoungeSurprise.Empty");
    public static string LoungeSurprise_StartPrompt => UiText.Get("LoungeSurprise.StartPrompt");
    public static string LoungeSurprise_Completed => UiText.Get("LoungeSurprise.Completed");
    /// <summary>
    /// This is an argument-free property, while LoungeCrocodilePanel_TimeLimit is a method taking
    /// minutes and seconds. They share a suffix but read different keys.
    /// </summary>
    public static string LoungeSurprise_TimeLimit => UiText.Get("LoungeSurprise.TimeLimit");
    public static string LoungeSurprise_HostLeft => UiText.Get("LoungeSurprise.HostLeft");
    public static string LoungeSurprise_Cancelled => UiText.Get("LoungeSurprise.Cancelled");
    public static string LoungeSurprise_Waiting => UiText.Get("LoungeSurprise.Waiting");
    public static string LoungeSurprise_YourTurn => UiText.Get("LoungeSurprise.YourTurn");
    public static string LoungeSurprise_AnnouncementPrefix => UiText.Get("LoungeSurprise.AnnouncementPrefix");
    public static string LoungeSurprise_Gift => UiText.Get("LoungeSurprise.Gift");

    /// <summary>
    /// Box and Proposed each take one int named number, and only their keys differ.
    /// </summary>
    public static string LoungeSurprise_Box(int number)
        => UiText.Format("LoungeSurprise.Box", (nameof(number), number));

    public static string LoungeSurprise_Recipient(string name)
        => UiText.Format("LoungeSurprise.Recipient", (nameof(name), name));

    public static string LoungeSurprise_Turn(string name)
        => UiText.Format("LoungeSurprise.Turn", (nameof(name), name));

    public static string LoungeSurprise_Proposed(int number)
        => UiText.Format("LoungeSurprise.Proposed", (nameof(number), number));

    /// <summary>
    /// Time follows the same minutes-and-seconds rule as the other split-time methods, with no
    /// carry from seconds into minutes.
    /// </summary>
    public static string LoungeSurprisePanel_Time(int minutes, int seconds)
        => UiText.Format("LoungeSurprisePanel.Time", (nameof(minutes), minutes), (nameof(seconds), seconds));

    public static string LoungeSurprisePanel_HostHint(string name)
        => UiText.Format("LoungeSurprisePanel.HostHint", (nameof(name), name));

    /// <summary>
    /// Choice and BoxLabel each pass a single "number" pair under their own LoungeSurprisePanel
    /// key, separate from the LoungeSurprise_Box key.
    /// </summary>
    public static string LoungeSurprisePanel_Choice(int number)
        => UiText.Format("LoungeSurprisePanel.Choice", (nameof(number), number));

    public static string LoungeSurprisePanel_BoxLabel(int number)
        => UiText.Format("LoungeSurprisePanel.BoxLabel", (nameof(number), number));
}
