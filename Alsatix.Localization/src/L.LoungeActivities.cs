/*
 * Supplies the lounge feature's display and spoken texts as static members of the partial class L,
 * each resolving one fixed key through UiText. Members without arguments are read-only properties
 * that call UiText.Get on every read, so this file caches nothing and each read returns what
 * UiText yields at that moment. Members with arguments call UiText.Format with their key and one
 * name-value tuple per argument. The System import is needed only for the DateTimeOffset parameter
 * of LoungeProgress_Week. Key prefixes group the members by area: progress, cooperation, tasks,
 * rewards, activities, the bomb, crocodile and dice games, screen sharing and guessing.
 */
using System;

namespace Alsatix.Localization;

public static partial class L
{
    /// <summary>
    /// Each key is the member name with its first underscore replaced by a dot, so
    /// LoungeProgress_Settlements reads "LoungeProgress.Settlements". Only the string literal
    /// reaches UiText, so renaming a member leaves its text unchanged, while a typo in a key goes
    /// unnoticed by the compiler.
    /// </summary>
    public static string LoungeProgress_Settlements => UiText.Get("LoungeProgress.Settlements");
    public static string LoungeProgress_NoSettlements => UiText.Get("LoungeProgress.NoSettlements");
    public static string LoungeProgress_BagRules => UiText.Get("LoungeProgress.BagRules");
    public static string LoungeProgress_SendBag => UiText.Get("LoungeProgress.SendBag");
    public static string LoungeProgress_BuyQuantity => UiText.Get("LoungeProgress.BuyQuantity");
    public static string LoungeProgress_QuantitySpeech => UiText.Get("LoungeProgress.QuantitySpeech");
    public static string LoungeProgress_AddBag => UiText.Get("LoungeProgress.AddBag");
    /// <summary>
    /// Sends four name-value pairs with the key, so LoungeProgress_Membership(3, badgeText,
    /// stateText, 1200) hands UiText.Format ("level", 3), ("badge", badgeText), ("state",
    /// stateText) and ("points", 1200L). Badge and state arrive as finished strings, while level
    /// and points keep their numeric types until UiText formats them.
    /// </summary>
    public static string LoungeProgress_Membership(int level, string badge, string state, long points)
        => UiText.Format("LoungeProgress.Membership", ("level", level), ("badge", badge), ("state", state), ("points", points));
    /// <summary>
    /// The six tuples follow the parameter order. Each value is paired with a literal name, so
    /// renaming a C# parameter does not change the name UiText receives. Reordering the parameters
    /// would require updating every caller.
    /// </summary>
    public static string LoungeProgress_Ranking(int rank, string name, int level, long points, string badge, string state)
        => UiText.Format("LoungeProgress.Ranking", ("rank", rank), ("name", name), ("level", level), ("points", points), ("badge", badge), ("state", state));
    /// <summary>
    /// Parameterless texts are properties, so callers read them without parentheses. Giving one an
    /// argument would turn it into a method and break each existing call site.
    /// </summary>
    public static string LoungeProgress_Lit => UiText.Get("LoungeProgress.Lit");
    public static string LoungeProgress_Dim => UiText.Get("LoungeProgress.Dim");
    /// <summary>
    /// Each tier name has its own key and member, so adding a tier means adding both a key and a
    /// property here.
    /// </summary>
    public static string LoungeProgress_TierNew => UiText.Get("LoungeProgress.TierNew");
    public static string LoungeProgress_TierGold => UiText.Get("LoungeProgress.TierGold");
    public static string LoungeProgress_TierDiamond => UiText.Get("LoungeProgress.TierDiamond");
    public static string LoungeProgress_TierLegendary => UiText.Get("LoungeProgress.TierLegendary");
    /// <summary>
    /// HighestTier is a fixed text with no tier or points argument.
    /// </summary>
    public static string LoungeProgress_HighestTier => UiText.Get("LoungeProgress.HighestTier");
    /// <summary>
    /// The until value is passed as a DateTimeOffset, not as preformatted text, so the rendering of
    /// the date, time and offset is left to UiText.Format. Points is a long, while next is already
    /// a string.
    /// </summary>
    public static string LoungeProgress_Week(string tier, long points, string next, DateTimeOffset until)
        => UiText.Format("LoungeProgress.Week", ("tier", tier), ("points", points), ("next", next), ("until", until));
    /// <summary>
    /// Takes the tier as a string and the points as a long. The names match the "tier" and "points"
    /// pairs used by LoungeProgress_Week.
    /// </summary>
    public static string LoungeProgress_NextTier(string tier, long points)
        => UiText.Format("LoungeProgress.NextTier", ("tier", tier), ("points", points));

    /// <summary>
    /// The cooperation texts start here. Title, Rules, History and First are fixed texts with no
    /// arguments.
    /// </summary>
    public static string LoungeCooperation_Title => UiText.Get("LoungeCooperation.Title");
    public static string LoungeCooperation_Rules => UiText.Get("LoungeCooperation.Rules");
    public static string LoungeCooperation_History => UiText.Get("LoungeCooperation.History");
    public static string LoungeCooperation_First => UiText.Get("LoungeCooperation.First");
    /// <summary>
    /// Mixes widths: points, contribution and cap are long, while people is an int. For example,
    /// (5000, 4, 1250, 2000) reaches UiText.Format as four pairs whose values keep those types.
    /// </summary>
    public static string LoungeCooperation_Summary(long points, int people, long contribution, long cap)
        => UiText.Format("LoungeCooperation.Summary", ("points", points), ("people", people), ("contribution", contribution), ("cap", cap));
    /// <summary>
    /// Count is a long here, while every count in the LoungeActivity group is an int.
    /// </summary>
    public static string LoungeCooperation_Trophies(long count)
        => UiText.Format("LoungeCooperation.Trophies", ("count", count));
    /// <summary>
    /// The week arrives as a string, so the caller formats the week itself. LoungeProgress_Week, by
    /// contrast, passes a DateTimeOffset on to UiText.
    /// </summary>
    public static string LoungeCooperation_Trophy(string name, string week, long points)
        => UiText.Format("LoungeCooperation.Trophy", ("name", name), ("week", week), ("points", points));
    /// <summary>
    /// The target is a long, and state is a finished string that the caller chooses, such as a text
    /// from one of the members below.
    /// </summary>
    public static string LoungeCooperation_Goal(string name, long target, string state)
        => UiText.Format("LoungeCooperation.Goal", ("name", name), ("target", target), ("state", state));
    /// <summary>
    /// Earned and Upcoming are fixed texts with no argument.
    /// </summary>
    public static string LoungeCooperation_Earned => UiText.Get("LoungeCooperation.Earned");
    public static string LoungeCooperation_Upcoming => UiText.Get("LoungeCooperation.Upcoming");
    /// <summary>
    /// These trophy names, together with JourneyStart, are fixed keys. Each new trophy needs its
    /// own key and member.
    /// </summary>
    public static string LoungeCooperation_TrophyStart => UiText.Get("LoungeCooperation.TrophyStart");
    public static string LoungeCooperation_TrophyCompany => UiText.Get("LoungeCooperation.TrophyCompany");
    public static string LoungeCooperation_TrophyHarmony => UiText.Get("LoungeCooperation.TrophyHarmony");
    public static string LoungeCooperation_JourneyStart => UiText.Get("LoungeCooperation.JourneyStart");

    /// <summary>
    /// Each task has a title key and a matching Description key. Adding a task requires both
    /// members, or the title will have no description to pair with.
    /// </summary>
    public static string LoungeTask_Texts => UiText.Get("LoungeTask.Texts");
    public static string LoungeTask_TextsDescription => UiText.Get("LoungeTask.TextsDescription");
    public static string LoungeTask_Voice => UiText.Get("LoungeTask.Voice");
    public static string LoungeTask_VoiceDescription => UiText.Get("LoungeTask.VoiceDescription");
    public static string LoungeTask_Invitations => UiText.Get("LoungeTask.Invitations");
    public static string LoungeTask_InvitationsDescription => UiText.Get("LoungeTask.InvitationsDescription");
    public static string LoungeTask_Gold => UiText.Get("LoungeTask.Gold");
    public static string LoungeTask_GoldDescription => UiText.Get("LoungeTask.GoldDescription");
    public static string LoungeTask_Diamonds => UiText.Get("LoungeTask.Diamonds");
    public static string LoungeTask_DiamondsDescription => UiText.Get("LoungeTask.DiamondsDescription");

    /// <summary>
    /// The daily reward's name and description are both fixed texts.
    /// </summary>
    public static string LoungeReward_DailyName => UiText.Get("LoungeReward.DailyName");
    public static string LoungeReward_DailyDescription => UiText.Get("LoungeReward.DailyDescription");
    /// <summary>
    /// Only the level reward's name varies. LevelName takes an int level, while LevelDescription
    /// takes no argument, so the description is the same for every level.
    /// </summary>
    public static string LoungeReward_LevelName(int level)
        => UiText.Format("LoungeReward.LevelName", ("level", level));
    public static string LoungeReward_LevelDescription => UiText.Get("LoungeReward.LevelDescription");
    /// <summary>
    /// The tier is an int here, while LoungeProgress_Week and LoungeProgress_NextTier take their
    /// tier as a string.
    /// </summary>
    public static string LoungeReward_PersonalName(int tier)
        => UiText.Format("LoungeReward.PersonalName", ("tier", tier));
    /// <summary>
    /// The personal and team descriptions send the same "points" pair as a long but use different
    /// keys, so the two texts can differ around the same number.
    /// </summary>
    public static string LoungeReward_PersonalDescription(long points)
        => UiText.Format("LoungeReward.PersonalDescription", ("points", points));
    public static string LoungeReward_TeamDescription(long points)
        => UiText.Format("LoungeReward.TeamDescription", ("points", points));

    /// <summary>
    /// TopicHeading and ActiveTopic both send a "text" pair, while ActivePoll sends "title". Each
    /// template sees only the name its own member passes.
    /// </summary>
    public static string LoungeActivity_TopicHeading(string text)
        => UiText.Format("LoungeActivity.TopicHeading", ("text", text));
    public static string LoungeActivity_ActivePoll(string title)
        => UiText.Format("LoungeActivity.ActivePoll", ("title", title));
    public static string LoungeActivity_ActiveTopic(string text)
        => UiText.Format("LoungeActivity.ActiveTopic", ("text", text));
    /// <summary>
    /// The queue length is an int passed as a "count" pair. Votes and TopicsLeft use the same name
    /// under their own keys.
    /// </summary>
    public static string LoungeActivity_Queue(int count)
        => UiText.Format("LoungeActivity.Queue", ("count", count));
    /// <summary>
    /// Takes one total in seconds. A 90-second remainder is passed as 90, while ClockSpeech takes
    /// minutes and seconds separately, so the same time there would be (1, 30).
    /// </summary>
    public static string LoungeActivity_Remaining(int seconds)
        => UiText.Format("LoungeActivity.Remaining", ("seconds", seconds));
    /// <summary>
    /// The cost is a string, so the amount and its unit are formatted by the caller before the
    /// call.
    /// </summary>
    public static string LoungeActivity_VoteCost(string cost)
        => UiText.Format("LoungeActivity.VoteCost", ("cost", cost));
    /// <summary>
    /// VoteConfirm and VoteSpeech take the same option and cost under the same names but use
    /// separate keys, so the shown and spoken forms can be worded differently.
    /// </summary>
    public static string LoungeActivity_VoteConfirm(string option, string cost)
        => UiText.Format("LoungeActivity.VoteConfirm", ("option", option), ("cost", cost));
    public static string LoungeActivity_VoteSpeech(string option, string cost)
        => UiText.Format("LoungeActivity.VoteSpeech", ("option", option), ("cost", cost));
    public static string LoungeActivity_Votes(int count)
        => UiText.Format("LoungeActivity.Votes", ("count", count));
    public static string LoungeActivity_VotePerson(string name)
        => UiText.Format("LoungeActivity.VotePerson", ("name", name));
    /// <summary>
    /// Takes a whole number of minutes as an int.
    /// </summary>
    public static string LoungeActivity_Minutes(int minutes)
        => UiText.Format("LoungeActivity.Minutes", ("minutes", minutes));
    /// <summary>
    /// Minutes and seconds are separate ints. Splitting a total is the caller's job: 125 seconds
    /// becomes (2, 5).
    /// </summary>
    public static string LoungeActivity_ClockSpeech(int minutes, int seconds)
        => UiText.Format("LoungeActivity.ClockSpeech", ("minutes", minutes), ("seconds", seconds));
    public static string LoungeActivity_TopicsLeft(int count)
        => UiText.Format("LoungeActivity.TopicsLeft", ("count", count));
    public static string LoungeActivity_SingingTurn(string name)
        => UiText.Format("LoungeActivity.SingingTurn", ("name", name));

    /// <summary>
    /// From here to the end of this group, every member is a fixed text with no argument, read
    /// through UiText.Get.
    /// </summary>
    public static string LoungeActivity_Title => UiText.Get("LoungeActivity.Title");
    public static string LoungeActivity_Intro => UiText.Get("LoungeActivity.Intro");
    public static string LoungeActivity_ToolsGroup => UiText.Get("LoungeActivity.ToolsGroup");
    public static string LoungeActivity_GamesGroup => UiText.Get("LoungeActivity.GamesGroup");
    public static string LoungeActivity_Poll => UiText.Get("LoungeActivity.Poll");
    public static string LoungeActivity_Clock => UiText.Get("LoungeActivity.Clock");
    public static string LoungeActivity_Topic => UiText.Get("LoungeActivity.Topic");
    public static string LoungeActivity_Singing => UiText.Get("LoungeActivity.Singing");
    public static string LoungeActivity_TicTacToe => UiText.Get("LoungeActivity.TicTacToe");
    public static string LoungeActivity_Spy => UiText.Get("LoungeActivity.Spy");
    public static string LoungeActivity_Guess => UiText.Get("LoungeActivity.Guess");
    public static string LoungeActivity_Crocodile => UiText.Get("LoungeActivity.Crocodile");
    public static string LoungeActivity_Bomb => UiText.Get("LoungeActivity.Bomb");
    public static string LoungeActivity_Fruit => UiText.Get("LoungeActivity.Fruit");
    public static string LoungeActivity_Dice => UiText.Get("LoungeActivity.Dice");
    public static string LoungeActivity_Surprise => UiText.Get("LoungeActivity.Surprise");
    /// <summary>
    /// NoPoll, NoTopic and SingingClosed are separate keys for the empty state of each tool, not
    /// one shared text.
    /// </summary>
    public static string LoungeActivity_NoPoll => UiText.Get("LoungeActivity.NoPoll");
    public static string LoungeActivity_ClockRunning => UiText.Get("LoungeActivity.ClockRunning");
    public static string LoungeActivity_ClockStopped => UiText.Get("LoungeActivity.ClockStopped");
    public static string LoungeActivity_NoTopic => UiText.Get("LoungeActivity.NoTopic");
    public static string LoungeActivity_SingingClosed => UiText.Get("LoungeActivity.SingingClosed");
    /// <summary>
    /// The rules text comes in two variants, MultipleRules and SingleRules, each under its own key.
    /// </summary>
    public static string LoungeActivity_MultipleRules => UiText.Get("LoungeActivity.MultipleRules");
    public static string LoungeActivity_SingleRules => UiText.Get("LoungeActivity.SingleRules");
    public static string LoungeActivity_NewPollStarted => UiText.Get("LoungeActivity.NewPollStarted");
    public static string LoungeActivity_FinalResults => UiText.Get("LoungeActivity.FinalResults");
    public static string LoungeActivity_FreeVote => UiText.Get("LoungeActivity.FreeVote");
    public static string LoungeActivity_ConfirmVote => UiText.Get("LoungeActivity.ConfirmVote");
    public static string LoungeActivity_Vote => UiText.Get("LoungeActivity.Vote");
    public static string LoungeActivity_OldPoll => UiText.Get("LoungeActivity.OldPoll");
    public static string LoungeActivity_Selected => UiText.Get("LoungeActivity.Selected");
    public static string LoungeActivity_EndPoll => UiText.Get("LoungeActivity.EndPoll");
    public static string LoungeActivity_EndRules => UiText.Get("LoungeActivity.EndRules");
    public static string LoungeActivity_End => UiText.Get("LoungeActivity.End");
    public static string LoungeActivity_Refresh => UiText.Get("LoungeActivity.Refresh");
    public static string LoungeActivity_NewPoll => UiText.Get("LoungeActivity.NewPoll");
    public static string LoungeActivity_OptionalTitle => UiText.Get("LoungeActivity.OptionalTitle");
    public static string LoungeActivity_PollTitle => UiText.Get("LoungeActivity.PollTitle");
    public static string LoungeActivity_VoteOn => UiText.Get("LoungeActivity.VoteOn");
    public static string LoungeActivity_Topics => UiText.Get("LoungeActivity.Topics");
    public static string LoungeActivity_MicPeople => UiText.Get("LoungeActivity.MicPeople");
    /// <summary>
    /// Placeholder and Speech members come in pairs: one text is shown in the input field and the
    /// other is read aloud for the same field.
    /// </summary>
    public static string LoungeActivity_OptionsPlaceholder => UiText.Get("LoungeActivity.OptionsPlaceholder");
    public static string LoungeActivity_OptionsSpeech => UiText.Get("LoungeActivity.OptionsSpeech");
    public static string LoungeActivity_NeedTwo => UiText.Get("LoungeActivity.NeedTwo");
    public static string LoungeActivity_PollMinutes => UiText.Get("LoungeActivity.PollMinutes");
    public static string LoungeActivity_ChoicesPerPerson => UiText.Get("LoungeActivity.ChoicesPerPerson");
    public static string LoungeActivity_OneOption => UiText.Get("LoungeActivity.OneOption");
    public static string LoungeActivity_MultipleOptions => UiText.Get("LoungeActivity.MultipleOptions");
    public static string LoungeActivity_VoteFee => UiText.Get("LoungeActivity.VoteFee");
    public static string LoungeActivity_Free => UiText.Get("LoungeActivity.Free");
    /// <summary>
    /// The amount is part of the localized text under this key, not a parameter, so this member
    /// cannot show any other amount. Free is the matching fee choice.
    /// </summary>
    public static string LoungeActivity_FiveDiamonds => UiText.Get("LoungeActivity.FiveDiamonds");
    public static string LoungeActivity_StartPoll => UiText.Get("LoungeActivity.StartPoll");
    public static string LoungeActivity_ClockNotStarted => UiText.Get("LoungeActivity.ClockNotStarted");
    public static string LoungeActivity_Timer => UiText.Get("LoungeActivity.Timer");
    /// <summary>
    /// Finished, Paused and Running are state labels, while Pause, StopClock and Resume are action
    /// labels. Each has its own key, so a state and the action that leads to it can be worded
    /// differently.
    /// </summary>
    public static string LoungeActivity_StopwatchState => UiText.Get("LoungeActivity.StopwatchState");
    public static string LoungeActivity_Finished => UiText.Get("LoungeActivity.Finished");
    public static string LoungeActivity_Paused => UiText.Get("LoungeActivity.Paused");
    public static string LoungeActivity_Running => UiText.Get("LoungeActivity.Running");
    public static string LoungeActivity_Pause => UiText.Get("LoungeActivity.Pause");
    public static string LoungeActivity_StopClock => UiText.Get("LoungeActivity.StopClock");
    public static string LoungeActivity_Resume => UiText.Get("LoungeActivity.Resume");
    public static string LoungeActivity_ClockType => UiText.Get("LoungeActivity.ClockType");
    /// <summary>
    /// Countdown and Stopwatch are the two choices listed under ClockType.
    /// </summary>
    public static string LoungeActivity_Countdown => UiText.Get("LoungeActivity.Countdown");
    public static string LoungeActivity_Stopwatch => UiText.Get("LoungeActivity.Stopwatch");
    /// <summary>
    /// SecondsPlaceholder and SecondsSpeech follow the same placeholder and spoken-label pairing as
    /// the options field above.
    /// </summary>
    public static string LoungeActivity_SecondsPlaceholder => UiText.Get("LoungeActivity.SecondsPlaceholder");
    public static string LoungeActivity_SecondsSpeech => UiText.Get("LoungeActivity.SecondsSpeech");
    public static string LoungeActivity_StartClock => UiText.Get("LoungeActivity.StartClock");
    public static string LoungeActivity_TopicPlaceholder => UiText.Get("LoungeActivity.TopicPlaceholder");
    public static string LoungeActivity_NewTopic => UiText.Get("LoungeActivity.NewTopic");
    public static string LoungeActivity_PinTopic => UiText.Get("LoungeActivity.PinTopic");
    public static string LoungeActivity_RemoveTopic => UiText.Get("LoungeActivity.RemoveTopic");
    /// <summary>
    /// The singing turn texts follow: rules, queue states and the host's actions, all with fixed
    /// keys.
    /// </summary>
    public static string LoungeActivity_SingingRules => UiText.Get("LoungeActivity.SingingRules");
    public static string LoungeActivity_WaitingNext => UiText.Get("LoungeActivity.WaitingNext");
    public static string LoungeActivity_QueueEmpty => UiText.Get("LoungeActivity.QueueEmpty");
    public static string LoungeActivity_JoinQueue => UiText.Get("LoungeActivity.JoinQueue");
    public static string LoungeActivity_LeaveQueue => UiText.Get("LoungeActivity.LeaveQueue");
    public static string LoungeActivity_OpenSinging => UiText.Get("LoungeActivity.OpenSinging");
    public static string LoungeActivity_NextPerson => UiText.Get("LoungeActivity.NextPerson");
    public static string LoungeActivity_EndSinging => UiText.Get("LoungeActivity.EndSinging");

    /// <summary>
    /// The bomb game texts start here. Both its fixed texts and its formatted texts use the
    /// "LoungeBomb." prefix.
    /// </summary>
    public static string LoungeBomb_Member => UiText.Get("LoungeBomb.Member");
    public static string LoungeBomb_Holding => UiText.Get("LoungeBomb.Holding");
    public static string LoungeBomb_TooFew => UiText.Get("LoungeBomb.TooFew");
    public static string LoungeBomb_Expired => UiText.Get("LoungeBomb.Expired");
    public static string LoungeBomb_Cancelled => UiText.Get("LoungeBomb.Cancelled");
    public static string LoungeBomb_StartPrompt => UiText.Get("LoungeBomb.StartPrompt");
    public static string LoungeBomb_Opened => UiText.Get("LoungeBomb.Opened");
    public static string LoungeBomb_HolderLeft => UiText.Get("LoungeBomb.HolderLeft");
    /// <summary>
    /// The number of registered players is an int, passed as a "count" pair.
    /// </summary>
    public static string LoungeBomb_Registration(int count)
        => UiText.Format("LoungeBomb.Registration", ("count", count));
    /// <summary>
    /// The seat is an int passed as a "seat" pair, so the caller chooses the seat numbering.
    /// </summary>
    public static string LoungeBomb_Seat(int seat)
        => UiText.Format("LoungeBomb.Seat", ("seat", seat));
    public static string LoungeBomb_Holder(string name)
        => UiText.Format("LoungeBomb.Holder", ("name", name));
    public static string LoungeBomb_Exploded(string name)
        => UiText.Format("LoungeBomb.Exploded", ("name", name));
    /// <summary>
    /// Takes two names under "from" and "to". Swapping the arguments swaps which player each name
    /// refers to.
    /// </summary>
    public static string LoungeBomb_Pass(string from, string to)
        => UiText.Format("LoungeBomb.Pass", ("from", from), ("to", to));
    public static string LoungeBomb_Left(string name)
        => UiText.Format("LoungeBomb.Left", ("name", name));

    /// <summary>
    /// The crocodile game texts start here, mirroring the bomb group's Member, Expired, Cancelled,
    /// StartPrompt and Opened keys under their own prefix.
    /// </summary>
    public static string LoungeCrocodile_Member => UiText.Get("LoungeCrocodile.Member");
    public static string LoungeCrocodile_YourTurn => UiText.Get("LoungeCrocodile.YourTurn");
    public static string LoungeCrocodile_TimeLimit => UiText.Get("LoungeCrocodile.TimeLimit");
    public static string LoungeCrocodile_Expired => UiText.Get("LoungeCrocodile.Expired");
    public static string LoungeCrocodile_Cancelled => UiText.Get("LoungeCrocodile.Cancelled");
    public static string LoungeCrocodile_StartPrompt => UiText.Get("LoungeCrocodile.StartPrompt");
    public static string LoungeCrocodile_ClosedMouth => UiText.Get("LoungeCrocodile.ClosedMouth");
    public static string LoungeCrocodile_Safe => UiText.Get("LoungeCrocodile.Safe");
    public static string LoungeCrocodile_Unpressed => UiText.Get("LoungeCrocodile.Unpressed");
    public static string LoungeCrocodile_Opened => UiText.Get("LoungeCrocodile.Opened");
    public static string LoungeCrocodile_Registration(int count)
        => UiText.Format("LoungeCrocodile.Registration", ("count", count));
    /// <summary>
    /// PlayerTurn takes a player number as an int, while Turn below takes a display name. Both
    /// express a turn, but each uses its own key.
    /// </summary>
    public static string LoungeCrocodile_PlayerTurn(int player)
        => UiText.Format("LoungeCrocodile.PlayerTurn", ("player", player));
    public static string LoungeCrocodile_Turn(string name)
        => UiText.Format("LoungeCrocodile.Turn", ("name", name));
    public static string LoungeCrocodile_Bite(string name)
        => UiText.Format("LoungeCrocodile.Bite", ("name", name));
    /// <summary>
    /// Tooth returns a string, and SafeMove and BiteMove take their tooth as a string. A caller can
    /// therefore nest them, for example LoungeCrocodile_SafeMove(name, LoungeCrocodile_Tooth(4)).
    /// </summary>
    public static string LoungeCrocodile_Tooth(int tooth)
        => UiText.Format("LoungeCrocodile.Tooth", ("tooth", tooth));
    public static string LoungeCrocodile_SafeMove(string name, string tooth)
        => UiText.Format("LoungeCrocodile.SafeMove", ("name", name), ("tooth", tooth));
    public static string LoungeCrocodile_BiteMove(string name, string tooth)
        => UiText.Format("LoungeCrocodile.BiteMove", ("name", name), ("tooth", tooth));
    /// <summary>
    /// Skipped and Left each take only the player's name.
    /// </summary>
    public static string LoungeCrocodile_Skipped(string name)
        => UiText.Format("LoungeCrocodile.Skipped", ("name", name));
    public static string LoungeCrocodile_Left(string name)
        => UiText.Format("LoungeCrocodile.Left", ("name", name));

    /// <summary>
    /// The three dice variant names are fixed texts. A caller can pass one as the variant string of
    /// LoungeDice_Roll.
    /// </summary>
    public static string LoungeDice_Classic => UiText.Get("LoungeDice.Classic");
    public static string LoungeDice_Triple => UiText.Get("LoungeDice.Triple");
    public static string LoungeDice_Bomb => UiText.Get("LoungeDice.Bomb");
    public static string LoungeDice_Title => UiText.Get("LoungeDice.Title");
    public static string LoungeDice_Choose => UiText.Get("LoungeDice.Choose");
    public static string LoungeDice_StartPrompt => UiText.Get("LoungeDice.StartPrompt");
    public static string LoungeDice_FreeSuffix => UiText.Get("LoungeDice.FreeSuffix");
    public static string LoungeDice_Opened => UiText.Get("LoungeDice.Opened");
    /// <summary>
    /// All three values are strings. The rolled numbers must be joined into a single values string
    /// by the caller, for example a triple roll passed as one text.
    /// </summary>
    public static string LoungeDice_Roll(string name, string variant, string values)
        => UiText.Format("LoungeDice.Roll", ("name", name), ("variant", variant), ("values", values));
    /// <summary>
    /// CostSuffix takes the cost as a string, while FreeSuffix is its fixed counterpart for the
    /// no-cost case.
    /// </summary>
    public static string LoungeDice_CostSuffix(string cost)
        => UiText.Format("LoungeDice.CostSuffix", ("cost", cost));

    /// <summary>
    /// The screen sharing texts start here, covering the prompts, states and error texts of the
    /// share feature.
    /// </summary>
    public static string LoungeShare_Title => UiText.Get("LoungeShare.Title");
    public static string LoungeShare_Intro => UiText.Get("LoungeShare.Intro");
    public static string LoungeShare_Android => UiText.Get("LoungeShare.Android");
    public static string LoungeShare_Start => UiText.Get("LoungeShare.Start");
    public static string LoungeShare_Stop => UiText.Get("LoungeShare.Stop");
    /// <summary>
    /// StopOther names the sharer, while Stop takes no argument.
    /// </summary>
    public static string LoungeShare_StopOther(string name)
        => UiText.Format("LoungeShare.StopOther", ("name", name));
    public static string LoungeShare_Nobody => UiText.Get("LoungeShare.Nobody");
    /// <summary>
    /// Active takes a name, while Nobody and Yours are fixed texts for the other two cases.
    /// </summary>
    public static string LoungeShare_Active(string name)
        => UiText.Format("LoungeShare.Active", ("name", name));
    public static string LoungeShare_Yours => UiText.Get("LoungeShare.Yours");
    public static string LoungeShare_Started(string name)
        => UiText.Format("LoungeShare.Started", ("name", name));
    /// <summary>
    /// YouStarted is the fixed form of Started(name) for the local user, so no name is passed.
    /// </summary>
    public static string LoungeShare_YouStarted => UiText.Get("LoungeShare.YouStarted");
    public static string LoungeShare_Ended => UiText.Get("LoungeShare.Ended");
    public static string LoungeShare_NeedSeat => UiText.Get("LoungeShare.NeedSeat");
    public static string LoungeShare_Unsupported => UiText.Get("LoungeShare.Unsupported");
    /// <summary>
    /// Unsupported, Denied and Failed are separate keys, so each failure can be reported with its
    /// own text.
    /// </summary>
    public static string LoungeShare_Denied => UiText.Get("LoungeShare.Denied");
    public static string LoungeShare_Failed => UiText.Get("LoungeShare.Failed");
    public static string LoungeShare_Starting => UiText.Get("LoungeShare.Starting");
    public static string LoungeShare_Mute => UiText.Get("LoungeShare.Mute");
    public static string LoungeShare_Unmute => UiText.Get("LoungeShare.Unmute");
    public static string LoungeShare_Notification => UiText.Get("LoungeShare.Notification");

    /// <summary>
    /// Only two guessing texts live here, both fixed: a member label and a prompt for the player's
    /// own description.
    /// </summary>
    public static string LoungeGuess_Member => UiText.Get("LoungeGuess.Member");
    public static string LoungeGuess_YourDescription => UiText.Get("LoungeGuess.YourDescription");
}
