/*
 * Turns text keys into on-screen strings for the Estimation card game screens and for tournament
 * sound cues, notifications, push channels, alerts, hub cards, player status, round names, honors
 * and the bracket. Each member's key is its own name with the underscore replaced by a dot, so
 * "Estimation_YourTurn" reads "Estimation.YourTurn". Members without arguments call UiText.Get.
 * Members with arguments call UiText.Format with (name, value) pairs whose names match the
 * method's parameter names. L stores no text itself, so adding a string means adding a member and
 * a key that follow the same pattern.
 */
using System.Collections.Concurrent;

namespace Alsatix.Localization;

public static partial class L
{
    // ---- Estimation
    public static string Estimation_YourTurn { get => UiText.Get("Estimation.YourTurn"); }

    /// <summary>
    /// Formatted members pass each argument as a named pair, so round 3 reaches UiText.Format as
    /// ("round", 3) under the key Estimation.RoundStarted; the text around the number comes from
    /// UiText.
    /// </summary>
    public static string Estimation_RoundStarted(int round)
        => UiText.Format("Estimation.RoundStarted", ("round", round));

    /// <summary>
    /// The suit arrives as a finished string, so any naming or translating of the suit has to
    /// happen before this call.
    /// </summary>
    public static string Estimation_MustFollow(string suit)
        => UiText.Format("Estimation.MustFollow", ("suit", suit));

    /// <summary>
    /// A property with only a getter runs UiText.Get again on every read, so L keeps no copy of the
    /// returned text between reads.
    /// </summary>
    public static string Estimation_MustCall { get => UiText.Get("Estimation.MustCall"); }

    /// <summary>
    /// All cards come in as one string, so joining several cards into a list is left to the caller.
    /// </summary>
    public static string Estimation_OnTable(string cards)
        => UiText.Format("Estimation.OnTable", ("cards", cards));

    /// <summary>
    /// An empty table has its own key, so callers need not pass an empty cards value to
    /// Estimation_OnTable to show it.
    /// </summary>
    public static string Estimation_TableEmpty { get => UiText.Get("Estimation.TableEmpty"); }

    /// <summary>
    /// Name and card are both strings, but each travels with its own placeholder name, so swapping
    /// them in the stored text does not mix them up.
    /// </summary>
    public static string Estimation_TrickCard(string name, string card)
        => UiText.Format("Estimation.TrickCard", ("name", name), ("card", card));

    public static string Estimation_Trump(string trump)
        => UiText.Format("Estimation.Trump", ("trump", trump));

    public static string Estimation_PhaseCalling { get => UiText.Get("Estimation.PhaseCalling"); }

    public static string Estimation_PhaseEstimating { get => UiText.Get("Estimation.PhaseEstimating"); }

    /// <summary>
    /// The numbers pass through unchanged: a seat with estimate 4, tricks 3 and points -4 sends
    /// exactly those three values, because no scoring is done here.
    /// </summary>
    public static string Estimation_RoundSeat(string name, int estimate, int tricks, int points)
        => UiText.Format("Estimation.RoundSeat",
            ("name", name), ("estimate", estimate), ("tricks", tricks), ("points", points));

    public static string Estimation_LeaveTitle { get => UiText.Get("Estimation.LeaveTitle"); }

    public static string EstimationTable_Practice { get => UiText.Get("EstimationTable.Practice"); }

    public static string EstimationTable_Rules { get => UiText.Get("EstimationTable.Rules"); }

    /// <summary>
    /// Nothing checks that round is within rounds; Badge(2, 10) sends ("round", 2) and ("rounds",
    /// 10), and Badge(12, 10) is passed through just the same.
    /// </summary>
    public static string EstimationTable_Badge(int round, int rounds)
        => UiText.Format("EstimationTable.Badge", ("round", round), ("rounds", rounds));

    public static string EstimationTable_CallAction(string call)
        => UiText.Format("EstimationTable.CallAction", ("call", call));

    /// <summary>
    /// The count is not checked, so zero or a negative value reaches the text as given.
    /// </summary>
    public static string EstimationTable_EstimateAction(int count)
        => UiText.Format("EstimationTable.EstimateAction", ("count", count));

    public static string EstimationTable_TricksCount(int count)
        => UiText.Format("EstimationTable.TricksCount", ("count", count));

    /// <summary>
    /// Unlike Estimation_RoundSeat, this member takes no name, and its pairs are in a different
    /// order. Because each value is named, the order of arguments does not decide where a value
    /// appears.
    /// </summary>
    public static string EstimationTable_Seat(int tricks, int estimate, int points)
        => UiText.Format("EstimationTable.Seat",
            ("tricks", tricks), ("estimate", estimate), ("points", points));

    public static string EstimationTable_SeatPoints(int points)
        => UiText.Format("EstimationTable.SeatPoints", ("points", points));

    public static string EstimationTable_ColEstimate { get => UiText.Get("EstimationTable.ColEstimate"); }

    public static string EstimationTable_ColTricks { get => UiText.Get("EstimationTable.ColTricks"); }

    public static string EstimationTable_ColPoints { get => UiText.Get("EstimationTable.ColPoints"); }

    public static string EstimationTable_Caller { get => UiText.Get("EstimationTable.Caller"); }

    public static string EstimationTable_Trick { get => UiText.Get("EstimationTable.Trick"); }

    public static string EstimationEntry_Heading { get => UiText.Get("EstimationEntry.Heading"); }

    public static string EstimationEntry_Intro { get => UiText.Get("EstimationEntry.Intro"); }

    public static string EstimationEntry_FourPlayers { get => UiText.Get("EstimationEntry.FourPlayers"); }

    public static string EstimationEntry_RulesHeading { get => UiText.Get("EstimationEntry.RulesHeading"); }

    public static string EstimationEntry_RulesOrigin { get => UiText.Get("EstimationEntry.RulesOrigin"); }

    public static string EstimationEntry_Unsupported { get => UiText.Get("EstimationEntry.Unsupported"); }

    /// <summary>
    /// TricksOf(3, 5) sends tricks 3 and estimate 5 as two separate named values rather than a
    /// ready-made "3/5" string.
    /// </summary>
    public static string EstimationTable_TricksOf(int tricks, int estimate)
        => UiText.Format("EstimationTable.TricksOf", ("tricks", tricks), ("estimate", estimate));

    /// <summary>
    /// The SoundCue members return text labels for cues, not audio.
    /// </summary>
    public static string SoundCue_TournamentNews { get => UiText.Get("SoundCue.TournamentNews"); }

    public static string SoundCue_TournamentTurn { get => UiText.Get("SoundCue.TournamentTurn"); }

    public static string SoundCue_TournamentMatch { get => UiText.Get("SoundCue.TournamentMatch"); }

    public static string SoundCue_TournamentAdvance { get => UiText.Get("SoundCue.TournamentAdvance"); }

    public static string SoundCue_TournamentOut { get => UiText.Get("SoundCue.TournamentOut"); }

    public static string SoundCue_TournamentChampion { get => UiText.Get("SoundCue.TournamentChampion"); }

    public static string SoundCue_TournamentJoined { get => UiText.Get("SoundCue.TournamentJoined"); }

    public static string SoundCue_TournamentReminder { get => UiText.Get("SoundCue.TournamentReminder"); }

    /// <summary>
    /// Every notification member takes one subject string under the placeholder "subject", so all
    /// of them can be called the same way.
    /// </summary>
    public static string Notifications_TournamentPublished(string subject)
        => UiText.Format("Notifications.TournamentPublished", ("subject", subject));

    public static string Notifications_TournamentTurn(string subject)
        => UiText.Format("Notifications.TournamentTurn", ("subject", subject));

    public static string Notifications_TournamentMatch(string subject)
        => UiText.Format("Notifications.TournamentMatch", ("subject", subject));

    public static string Notifications_TournamentAdvanced(string subject)
        => UiText.Format("Notifications.TournamentAdvanced", ("subject", subject));

    public static string Notifications_TournamentEliminated(string subject)
        => UiText.Format("Notifications.TournamentEliminated", ("subject", subject));

    public static string Notifications_TournamentChampion(string subject)
        => UiText.Format("Notifications.TournamentChampion", ("subject", subject));

    /// <summary>
    /// The three push channel names are plain lookups with no arguments.
    /// </summary>
    public static string Push_TournamentNewsChannel { get => UiText.Get("Push.TournamentNewsChannel"); }

    public static string Push_TournamentTurnChannel { get => UiText.Get("Push.TournamentTurnChannel"); }

    public static string Push_TournamentResultsChannel { get => UiText.Get("Push.TournamentResultsChannel"); }

    public static string TournamentAlert_NewTitle { get => UiText.Get("TournamentAlert.NewTitle"); }

    /// <summary>
    /// The when value is already a string, so dates and times are formatted before the call, not in
    /// this layer.
    /// </summary>
    public static string TournamentAlert_NewBody(string name, string game, string when)
        => UiText.Format("TournamentAlert.NewBody",
            ("name", name), ("game", game), ("when", when));

    public static string TournamentAlert_View { get => UiText.Get("TournamentAlert.View"); }

    public static string TournamentAlert_Later { get => UiText.Get("TournamentAlert.Later"); }

    public static string TournamentAlert_TurnTitle { get => UiText.Get("TournamentAlert.TurnTitle"); }

    public static string TournamentAlert_TurnBody(string name)
        => UiText.Format("TournamentAlert.TurnBody", ("name", name));

    public static string TournamentAlert_Attend { get => UiText.Get("TournamentAlert.Attend"); }

    public static string TournamentAlert_MatchTitle { get => UiText.Get("TournamentAlert.MatchTitle"); }

    public static string TournamentAlert_MatchBody(string name)
        => UiText.Format("TournamentAlert.MatchBody", ("name", name));

    public static string TournamentAlert_Enter { get => UiText.Get("TournamentAlert.Enter"); }

    public static string TournamentHub_JoinNow { get => UiText.Get("TournamentHub.JoinNow"); }

    public static string TournamentHub_Joined { get => UiText.Get("TournamentHub.Joined"); }

    public static string TournamentHub_StartsIn(string time)
        => UiText.Format("TournamentHub.StartsIn", ("time", time));

    public static string TournamentHub_StartsAt(string when)
        => UiText.Format("TournamentHub.StartsAt", ("when", when));

    public static string TournamentHub_Live { get => UiText.Get("TournamentHub.Live"); }

    /// <summary>
    /// Players(12, 16) sends registered 12 and capacity 16; a registered count above capacity is
    /// not rejected.
    /// </summary>
    public static string TournamentHub_Players(int registered, int capacity)
        => UiText.Format("TournamentHub.Players", ("registered", registered), ("capacity", capacity));

    public static string TournamentHub_FirstPrize(string prize)
        => UiText.Format("TournamentHub.FirstPrize", ("prize", prize));

    public static string TournamentHub_Featured { get => UiText.Get("TournamentHub.Featured"); }

    public static string TournamentHub_NoneOpen { get => UiText.Get("TournamentHub.NoneOpen"); }

    public static string TournamentMy_Registered(string time)
        => UiText.Format("TournamentMy.Registered", ("time", time));

    public static string TournamentMy_AttendBy(string time)
        => UiText.Format("TournamentMy.AttendBy", ("time", time));

    public static string TournamentMy_WaitingOpponent { get => UiText.Get("TournamentMy.WaitingOpponent"); }

    public static string TournamentMy_Playing { get => UiText.Get("TournamentMy.Playing"); }

    /// <summary>
    /// Here round is a string, unlike the int in Estimation_RoundStarted, so text such as
    /// TournamentRound_Semi can be passed in as the round.
    /// </summary>
    public static string TournamentMy_NextMatch(string round, string time)
        => UiText.Format("TournamentMy.NextMatch", ("round", round), ("time", time));

    public static string TournamentMy_Out { get => UiText.Get("TournamentMy.Out"); }

    public static string TournamentMy_Champion { get => UiText.Get("TournamentMy.Champion"); }

    /// <summary>
    /// The place is sent as an int, so place 2 arrives as the number 2; any ordinal wording depends
    /// on the text UiText holds.
    /// </summary>
    public static string TournamentMy_Place(int place)
        => UiText.Format("TournamentMy.Place", ("place", place));

    /// <summary>
    /// Only three named rounds exist here: final, semi and quarter. Other rounds have no label of
    /// their own in this file.
    /// </summary>
    public static string TournamentRound_Final { get => UiText.Get("TournamentRound.Final"); }

    public static string TournamentRound_Semi { get => UiText.Get("TournamentRound.Semi"); }

    public static string TournamentRound_Quarter { get => UiText.Get("TournamentRound.Quarter"); }

    /// <summary>
    /// This cue comes after the other SoundCue members but keeps the same key pattern, so grouping
    /// in the file does not affect lookup.
    /// </summary>
    public static string SoundCue_TournamentFinal { get => UiText.Get("SoundCue.TournamentFinal"); }

    public static string Notifications_TournamentLastCall(string subject)
        => UiText.Format("Notifications.TournamentLastCall", ("subject", subject));

    public static string Notifications_TournamentFinal(string subject)
        => UiText.Format("Notifications.TournamentFinal", ("subject", subject));

    /// <summary>
    /// Like the other alert titles, the last-call and final titles take no arguments. The event
    /// they name is given through the Notifications and TournamentMy members.
    /// </summary>
    public static string TournamentAlert_LastCallTitle { get => UiText.Get("TournamentAlert.LastCallTitle"); }

    public static string TournamentAlert_FinalTitle { get => UiText.Get("TournamentAlert.FinalTitle"); }

    public static string TournamentAlert_Watch { get => UiText.Get("TournamentAlert.Watch"); }

    public static string TournamentMy_FinalLive { get => UiText.Get("TournamentMy.FinalLive"); }

    public static string TournamentHonors_Title { get => UiText.Get("TournamentHonors.Title"); }

    public static string TournamentHonors_Recent { get => UiText.Get("TournamentHonors.Recent"); }

    public static string TournamentHonors_Top { get => UiText.Get("TournamentHonors.Top"); }

    /// <summary>
    /// Tournament, game and date are all strings, so the date shown is whatever the caller
    /// formatted.
    /// </summary>
    public static string TournamentHonors_Won(string tournament, string game, string date)
        => UiText.Format("TournamentHonors.Won", ("tournament", tournament), ("game", game), ("date", date));

    /// <summary>
    /// The count goes in as a bare int, so the stored text has to handle any singular or plural
    /// wording.
    /// </summary>
    public static string TournamentHonors_Titles(int count)
        => UiText.Format("TournamentHonors.Titles", ("count", count));

    public static string TournamentHonors_Empty { get => UiText.Get("TournamentHonors.Empty"); }

    /// <summary>
    /// The banner pairs a player name with a tournament name, both passed unchanged.
    /// </summary>
    public static string TournamentHonors_Banner(string player, string tournament)
        => UiText.Format("TournamentHonors.Banner", ("player", player), ("tournament", tournament));

    public static string TournamentBracket_Title { get => UiText.Get("TournamentBracket.Title"); }

    /// <summary>
    /// The last member, like the ones before it, reads its key through UiText.Get on every access.
    /// </summary>
    public static string TournamentBracket_Pending { get => UiText.Get("TournamentBracket.Pending"); }
}
