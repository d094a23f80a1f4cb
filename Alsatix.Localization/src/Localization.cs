/*
 * Exposes the display texts for the Jackaroo and Lounge screens as typed static members, so
 * callers never handle raw keys. Parameterless properties call UiText.Get with a fixed key, while
 * methods that take values call UiText.Format with the key plus one name-value pair per parameter.
 * The two count-based methods call UiText.Plural instead. Each key is the member name with every
 * underscore written as a dot, and each placeholder name is spelled exactly like its parameter.
 * Nothing is cached, so every property read or method call goes to UiText again.
 */
using System;

namespace Alsatix.Localization;

public static partial class L {
    /// <summary>
    /// Passes the key and a single pair named "cards". The card text arrives as a string already,
    /// so the caller has to build it before this call.
    /// </summary>
    public static string Jackaroo_Said_Burnt(string cards) =>
        UiText.Format("Jackaroo.Said.Burnt", ("cards", cards));

    /// <summary>
    /// Uses UiText.Plural rather than Format and passes the count as a long with no named pairs.
    /// For example, Jackaroo_Said_Earlier(3) looks up "Jackaroo.Said.Earlier" with count 3, and
    /// UiText decides how that count picks a form.
    /// </summary>
    public static string Jackaroo_Said_Earlier(long count) => UiText.Plural("Jackaroo.Said.Earlier", count);
    /// <summary>
    /// Status texts without values are expression-bodied properties, so each read returns whatever
    /// UiText.Get yields for the key at that moment rather than a stored copy.
    /// </summary>
    public static string Jackaroo_Status_Unavailable => UiText.Get("Jackaroo.Status.Unavailable");
    public static string Jackaroo_Status_Waiting => UiText.Get("Jackaroo.Status.Waiting");
    public static string Jackaroo_Status_TeamWon => UiText.Get("Jackaroo.Status.TeamWon");
    public static string Jackaroo_Status_Won => UiText.Get("Jackaroo.Status.Won");
    public static string Jackaroo_Status_Over => UiText.Get("Jackaroo.Status.Over");
    public static string Jackaroo_Status_YourTurn => UiText.Get("Jackaroo.Status.YourTurn");
    /// <summary>
    /// The turn status uses two keys. Jackaroo_Status_YourTurn has no placeholder, while this one
    /// fills a "player" slot with the given name, and the caller chooses which of the two to show.
    /// </summary>
    public static string Jackaroo_Status_Turn(string player) =>
        UiText.Format("Jackaroo.Status.Turn", ("player", player));

    /// <summary>
    /// Jackaroo_Prompt_YourTurn and Jackaroo_Result_TeamWon read keys distinct from
    /// Jackaroo_Status_YourTurn and Jackaroo_Status_TeamWon, so each group's text can differ even
    /// though the member names end the same.
    /// </summary>
    public static string Jackaroo_Prompt_YourTurn => UiText.Get("Jackaroo.Prompt.YourTurn");
    public static string Jackaroo_Result_TeamWon => UiText.Get("Jackaroo.Result.TeamWon");
    /// <summary>
    /// Each of the four connection states has its own parameterless key. Any connection detail that
    /// needs a value must go through a Format member such as Jackaroo_Turn_Disconnected.
    /// </summary>
    public static string Jackaroo_Connection_Changed => UiText.Get("Jackaroo.Connection.Changed");
    public static string Jackaroo_Connection_Confirming => UiText.Get("Jackaroo.Connection.Confirming");
    public static string Jackaroo_Connection_Connected => UiText.Get("Jackaroo.Connection.Connected");
    public static string Jackaroo_Connection_Disconnected => UiText.Get("Jackaroo.Connection.Disconnected");
    public static string Jackaroo_Turn_OtherAccount => UiText.Get("Jackaroo.Turn.OtherAccount");
    /// <summary>
    /// Takes the status as a ready-made string and places it in a "status" slot. A caller can
    /// therefore pass in the text of another member, for instance Jackaroo_Connection_Disconnected.
    /// </summary>
    public static string Jackaroo_Turn_Disconnected(string status) =>
        UiText.Format("Jackaroo.Turn.Disconnected", ("status", status));

    public static string Jackaroo_Error_Unconfirmed => UiText.Get("Jackaroo.Error.Unconfirmed");
    public static string Jackaroo_Error_Rejected => UiText.Get("Jackaroo.Error.Rejected");
    /// <summary>
    /// The leave texts split into three title keys and five body keys, each read separately, and
    /// none of them takes an argument.
    /// </summary>
    public static string Jackaroo_Leave_DeclineTitle => UiText.Get("Jackaroo.Leave.DeclineTitle");
    public static string Jackaroo_Leave_WithdrawTitle => UiText.Get("Jackaroo.Leave.WithdrawTitle");
    public static string Jackaroo_Leave_PageTitle => UiText.Get("Jackaroo.Leave.PageTitle");
    public static string Jackaroo_Leave_Decline => UiText.Get("Jackaroo.Leave.Decline");
    public static string Jackaroo_Leave_Withdraw => UiText.Get("Jackaroo.Leave.Withdraw");
    public static string Jackaroo_Leave_WithdrawDuel => UiText.Get("Jackaroo.Leave.WithdrawDuel");
    public static string Jackaroo_Leave_Disconnected => UiText.Get("Jackaroo.Leave.Disconnected");
    public static string Jackaroo_Leave_Unconfirmed => UiText.Get("Jackaroo.Leave.Unconfirmed");
    /// <summary>
    /// Fills four slots, one string and three ints. For example, Jackaroo_Summary_Player("A", 2, 1,
    /// 1) passes key "Jackaroo.Summary.Player" with ("player", "A"), ("home", 2), ("nest", 1),
    /// ("track", 1).
    /// </summary>
    public static string Jackaroo_Summary_Player(string player, int home, int nest, int track) =>
        UiText.Format("Jackaroo.Summary.Player", ("player", player), ("home", home), ("nest", nest), ("track", track));
    /// <summary>
    /// The seat is passed as an int rather than text, so its rendering is left to UiText.Format.
    /// For example, seat 3 yields the pair ("seat", 3).
    /// </summary>
    public static string Jackaroo_Player(int seat) => UiText.Format("Jackaroo.Player", ("seat", seat));
    /// <summary>
    /// This is the second of the two plural lookups. The count is a long, so an int card count
    /// widens implicitly.
    /// </summary>
    public static string Jackaroo_Seat_Cards(long count) => UiText.Plural("Jackaroo.Seat.Cards", count);
    /// <summary>
    /// YourTeam and OtherTeam take only the card text, while Jackaroo_Seat_Team also takes a team
    /// number. All three use a slot named "cards".
    /// </summary>
    public static string Jackaroo_Seat_YourTeam(string cards) =>
        UiText.Format("Jackaroo.Seat.YourTeam", ("cards", cards));

    public static string Jackaroo_Seat_OtherTeam(string cards) =>
        UiText.Format("Jackaroo.Seat.OtherTeam", ("cards", cards));

    public static string Jackaroo_Seat_Team(string cards, int team) =>
        UiText.Format("Jackaroo.Seat.Team", ("cards", cards), ("team", team));

    /// <summary>
    /// The seat state words are plain lookups and carry no seat or player value.
    /// </summary>
    public static string Jackaroo_Seat_Withdrawn => UiText.Get("Jackaroo.Seat.Withdrawn");
    public static string Jackaroo_Seat_Ready => UiText.Get("Jackaroo.Seat.Ready");
    public static string Jackaroo_Seat_Preparing => UiText.Get("Jackaroo.Seat.Preparing");
    public static string Jackaroo_Seat_Turn => UiText.Get("Jackaroo.Seat.Turn");
    /// <summary>
    /// Although it is split over several lines, it is built the same way as the one-line Format
    /// calls: the key first, then the "player" and "cards" pairs.
    /// </summary>
    public static string Jackaroo_State_Player(string player, string cards) =>
        UiText.Format(
            "Jackaroo.State.Player",
            ("player", player),
            ("cards", cards));

    /// <summary>
    /// Of the page texts for choosing a play, only Jackaroo_Page_PlayDescription takes a value,
    /// which is the play's text in a "play" slot.
    /// </summary>
    public static string Jackaroo_Page_ChoosePlay => UiText.Get("Jackaroo.Page.ChoosePlay");
    public static string Jackaroo_Page_ChoosePlayDescription => UiText.Get("Jackaroo.Page.ChoosePlayDescription");
    public static string Jackaroo_Page_Play => UiText.Get("Jackaroo.Page.Play");
    public static string Jackaroo_Page_PlayDescription(string play) =>
        UiText.Format("Jackaroo.Page.PlayDescription", ("play", play));

    public static string Jackaroo_Page_PlayChosen => UiText.Get("Jackaroo.Page.PlayChosen");
    public static string Jackaroo_Page_Clear => UiText.Get("Jackaroo.Page.Clear");
    public static string Jackaroo_Page_RulesTitle => UiText.Get("Jackaroo.Page.RulesTitle");
    public static string Jackaroo_Page_Rules => UiText.Get("Jackaroo.Page.Rules");
    /// <summary>
    /// The three selection texts share a "card" slot and differ only in key. The caller picks None,
    /// Choose or Discard and passes the same card string.
    /// </summary>
    public static string Jackaroo_Page_Selection_None(string card) =>
        UiText.Format("Jackaroo.Page.Selection.None", ("card", card));

    public static string Jackaroo_Page_Selection_Choose(string card) =>
        UiText.Format("Jackaroo.Page.Selection.Choose", ("card", card));

    public static string Jackaroo_Page_Selection_Discard(string card) =>
        UiText.Format("Jackaroo.Page.Selection.Discard", ("card", card));

    /// <summary>
    /// Mode names appear twice, here under Jackaroo.Mode and again under Jackaroo.Entry.Mode, as
    /// distinct keys. Editing one set of texts therefore does not change the other.
    /// </summary>
    public static string Jackaroo_Mode_Basic => UiText.Get("Jackaroo.Mode.Basic");
    public static string Jackaroo_Mode_BasicQuick => UiText.Get("Jackaroo.Mode.BasicQuick");
    public static string Jackaroo_Mode_Complex => UiText.Get("Jackaroo.Mode.Complex");
    public static string Jackaroo_Mode_ComplexQuick => UiText.Get("Jackaroo.Mode.ComplexQuick");
    public static string Jackaroo_Mode_Duel => UiText.Get("Jackaroo.Mode.Duel");
    /// <summary>
    /// The menu and list labels are fixed lookups with no placeholders.
    /// </summary>
    public static string Jackaroo_Menu_Around => UiText.Get("Jackaroo.Menu.Around");
    public static string Jackaroo_Menu_PieceList => UiText.Get("Jackaroo.Menu.PieceList");
    public static string Jackaroo_Menu_NextPiece => UiText.Get("Jackaroo.Menu.NextPiece");
    public static string Jackaroo_Menu_PreviousPiece => UiText.Get("Jackaroo.Menu.PreviousPiece");
    public static string Jackaroo_Menu_ToHand => UiText.Get("Jackaroo.Menu.ToHand");
    public static string Jackaroo_Menu_ToPieces => UiText.Get("Jackaroo.Menu.ToPieces");
    public static string Jackaroo_Menu_Function => UiText.Get("Jackaroo.Menu.Function");
    public static string Jackaroo_List_Title => UiText.Get("Jackaroo.List.Title");
    public static string Jackaroo_List_Close => UiText.Get("Jackaroo.List.Close");
    /// <summary>
    /// Each blocked reason is its own key with no values, so any message naming a card or a player
    /// has to be put together by the caller.
    /// </summary>
    public static string Jackaroo_Blocked_NotYourTurn => UiText.Get("Jackaroo.Blocked.NotYourTurn");
    public static string Jackaroo_Blocked_NoCard => UiText.Get("Jackaroo.Blocked.NoCard");
    public static string Jackaroo_Blocked_NotWithCard => UiText.Get("Jackaroo.Blocked.NotWithCard");
    public static string Jackaroo_Blocked_Watching => UiText.Get("Jackaroo.Blocked.Watching");
    public static string Jackaroo_Blocked_Changed => UiText.Get("Jackaroo.Blocked.Changed");
    public static string Jackaroo_Focus_Failed => UiText.Get("Jackaroo.Focus.Failed");

    /// <summary>
    /// The entry texts pair each of the five modes with a name key and an explain key. For example,
    /// Jackaroo_Entry_Mode_Duel reads "Jackaroo.Entry.Mode.Duel" and Jackaroo_Entry_Explain_Duel
    /// reads "Jackaroo.Entry.Explain.Duel".
    /// </summary>
    public static string Jackaroo_Entry_ModeTitle => UiText.Get("Jackaroo.Entry.ModeTitle");
    public static string Jackaroo_Entry_ModeDescription => UiText.Get("Jackaroo.Entry.ModeDescription");
    public static string Jackaroo_Entry_Mode_Basic => UiText.Get("Jackaroo.Entry.Mode.Basic");
    public static string Jackaroo_Entry_Mode_BasicQuick => UiText.Get("Jackaroo.Entry.Mode.BasicQuick");
    public static string Jackaroo_Entry_Mode_Complex => UiText.Get("Jackaroo.Entry.Mode.Complex");
    public static string Jackaroo_Entry_Mode_ComplexQuick => UiText.Get("Jackaroo.Entry.Mode.ComplexQuick");
    public static string Jackaroo_Entry_Mode_Duel => UiText.Get("Jackaroo.Entry.Mode.Duel");
    public static string Jackaroo_Entry_Explain_Basic => UiText.Get("Jackaroo.Entry.Explain.Basic");
    public static string Jackaroo_Entry_Explain_BasicQuick => UiText.Get("Jackaroo.Entry.Explain.BasicQuick");
    public static string Jackaroo_Entry_Explain_Complex => UiText.Get("Jackaroo.Entry.Explain.Complex");
    public static string Jackaroo_Entry_Explain_ComplexQuick => UiText.Get("Jackaroo.Entry.Explain.ComplexQuick");
    public static string Jackaroo_Entry_Explain_Duel => UiText.Get("Jackaroo.Entry.Explain.Duel");
    public static string Jackaroo_Entry_Guide => UiText.Get("Jackaroo.Entry.Guide");
    /// <summary>
    /// The guide texts come as title and text pairs for Team, Basic, Complex, Duel and Play, plus
    /// an overall title and heading.
    /// </summary>
    public static string Jackaroo_Guide_Title => UiText.Get("Jackaroo.Guide.Title");
    public static string Jackaroo_Guide_Heading => UiText.Get("Jackaroo.Guide.Heading");
    public static string Jackaroo_Guide_Team_Title => UiText.Get("Jackaroo.Guide.Team.Title");
    public static string Jackaroo_Guide_Team_Text => UiText.Get("Jackaroo.Guide.Team.Text");
    public static string Jackaroo_Guide_Basic_Title => UiText.Get("Jackaroo.Guide.Basic.Title");
    public static string Jackaroo_Guide_Basic_Text => UiText.Get("Jackaroo.Guide.Basic.Text");
    public static string Jackaroo_Guide_Complex_Title => UiText.Get("Jackaroo.Guide.Complex.Title");
    public static string Jackaroo_Guide_Complex_Text => UiText.Get("Jackaroo.Guide.Complex.Text");
    public static string Jackaroo_Guide_Duel_Title => UiText.Get("Jackaroo.Guide.Duel.Title");
    public static string Jackaroo_Guide_Duel_Text => UiText.Get("Jackaroo.Guide.Duel.Text");
    public static string Jackaroo_Guide_Play_Title => UiText.Get("Jackaroo.Guide.Play.Title");
    public static string Jackaroo_Guide_Play_Text => UiText.Get("Jackaroo.Guide.Play.Text");

    /// <summary>
    /// The Lounge members start here. Like the Jackaroo ones, the economy and rocket properties
    /// read fixed keys under their own prefixes.
    /// </summary>
    public static string LoungeEconomy_Promote => UiText.Get("LoungeEconomy.Promote");
    public static string LoungeEconomy_Skins => UiText.Get("LoungeEconomy.Skins");
    public static string LoungeEconomy_Rules => UiText.Get("LoungeEconomy.Rules");
    public static string LoungeEconomy_Welcome => UiText.Get("LoungeEconomy.Welcome");
    public static string LoungeEconomy_Upgrade => UiText.Get("LoungeEconomy.Upgrade");
    public static string LoungeEconomy_Title => UiText.Get("LoungeEconomy.Title");
    public static string LoungeEconomy_Highest => UiText.Get("LoungeEconomy.Highest");
    public static string LoungeRocket_Moments => UiText.Get("LoungeRocket.Moments");
    public static string LoungeRocket_FuelRules => UiText.Get("LoungeRocket.FuelRules");
    public static string LoungeRocket_RewardRules => UiText.Get("LoungeRocket.RewardRules");
    public static string LoungeRocket_Launch => UiText.Get("LoungeRocket.Launch");
    public static string LoungeRocket_LaunchConfirm => UiText.Get("LoungeRocket.LaunchConfirm");
    public static string LoungeRocket_LaunchAction => UiText.Get("LoungeRocket.LaunchAction");
    public static string LoungeRocket_Chests => UiText.Get("LoungeRocket.Chests");
    public static string LoungeRocket_Empty => UiText.Get("LoungeRocket.Empty");
    public static string LoungeRocket_Public => UiText.Get("LoungeRocket.Public");
    public static string LoungeRocket_NoAnnouncements => UiText.Get("LoungeRocket.NoAnnouncements");
    public static string LoungeRocket_Title => UiText.Get("LoungeRocket.Title");
    public static string LoungeRocket_Claim => UiText.Get("LoungeRocket.Claim");
    public static string LoungeRocket_Claimed => UiText.Get("LoungeRocket.Claimed");
    public static string LoungeRocket_ClaimChest => UiText.Get("LoungeRocket.ClaimChest");

    /// <summary>
    /// Passes the DateTimeOffset itself rather than a string, so formatting the date and time is
    /// left to UiText.Format.
    /// </summary>
    public static string LoungeEconomy_PromotedUntil(DateTimeOffset until) =>
        UiText.Format("LoungeEconomy.PromotedUntil", ("until", until));
    /// <summary>
    /// The plan name and the upgrade cost below arrive as strings already formatted by the caller,
    /// while the deputy count is an int.
    /// </summary>
    public static string LoungeEconomy_CurrentPlan(string name) =>
        UiText.Format("LoungeEconomy.CurrentPlan", ("name", name));
    public static string LoungeEconomy_Deputies(int count) =>
        UiText.Format("LoungeEconomy.Deputies", ("count", count));
    public static string LoungeEconomy_UpgradeCost(string cost) =>
        UiText.Format("LoungeEconomy.UpgradeCost", ("cost", cost));
    /// <summary>
    /// Fuel is a long, while launched and limit are ints. For example, Fuel(1200, 2, 3) passes
    /// ("fuel", 1200L), ("launched", 2) and ("limit", 3).
    /// </summary>
    public static string LoungeRocket_Fuel(long fuel, int launched, int limit) =>
        UiText.Format(
            "LoungeRocket.Fuel",
            ("fuel", fuel),
            ("launched", launched),
            ("limit", limit));

    /// <summary>
    /// Shares the "fuel" slot name with LoungeRocket_Fuel but uses a separate key and adds
    /// "required", so the two texts can be worded differently.
    /// </summary>
    public static string LoungeRocket_FuelSpeech(long fuel, int required) =>
        UiText.Format(
            "LoungeRocket.FuelSpeech",
            ("fuel", fuel),
            ("required", required));

    /// <summary>
    /// Reset and TitleUntil each pass a single time named "at", under different keys.
    /// </summary>
    public static string LoungeRocket_Reset(DateTimeOffset at) =>
        UiText.Format("LoungeRocket.Reset", ("at", at));
    public static string LoungeRocket_TitleUntil(DateTimeOffset at) =>
        UiText.Format("LoungeRocket.TitleUntil", ("at", at));
    /// <summary>
    /// Chest and Visit share the name, remaining and at slots. Visit adds a "room" string ahead of
    /// them.
    /// </summary>
    public static string LoungeRocket_Chest(string name, int remaining, DateTimeOffset at) =>
        UiText.Format("LoungeRocket.Chest", ("name", name), ("remaining", remaining), ("at", at));
    public static string LoungeRocket_Visit(string room, string name, int remaining, DateTimeOffset at) =>
        UiText.Format(
            "LoungeRocket.Visit",
            ("room", room),
            ("name", name),
            ("remaining", remaining),
            ("at", at));

    /// <summary>
    /// Capacity and LegacyCapacity take the same three values with the same slot names and differ
    /// only in key. Popularity is a decimal, so fractional values reach Format without rounding
    /// here.
    /// </summary>
    public static string LoungeEconomy_Capacity(int guests, int mics, decimal popularity) =>
        UiText.Format(
            "LoungeEconomy.Capacity",
            ("guests", guests),
            ("mics", mics),
            ("popularity", popularity));
    public static string LoungeEconomy_LegacyCapacity(int guests, int mics, decimal popularity) =>
        UiText.Format(
            "LoungeEconomy.LegacyCapacity",
            ("guests", guests),
            ("mics", mics),
            ("popularity", popularity));
    /// <summary>
    /// Carries five values. Moderators and members appear only here, not in the two capacity texts.
    /// </summary>
    public static string LoungeEconomy_UpgradeDetails(
        int guests, int mics, int moderators, int members, decimal popularity) =>
        UiText.Format(
            "LoungeEconomy.UpgradeDetails",
            ("guests", guests),
            ("mics", mics),
            ("moderators", moderators),
            ("members", members),
            ("popularity", popularity));
    /// <summary>
    /// Mixes a name string, an int guest count and a cost string that the caller formats
    /// beforehand.
    /// </summary>
    public static string LoungeEconomy_UpgradeConfirmation(string name, int guests, string cost) =>
        UiText.Format(
            "LoungeEconomy.UpgradeConfirmation",
            ("name", name),
            ("guests", guests),
            ("cost", cost));
    /// <summary>
    /// The moments properties are plain lookups. Explanation is wrapped onto two lines but is the
    /// same kind of call.
    /// </summary>
    public static string RocketMoments_Empty => UiText.Get("RocketMoments.Empty");
    public static string RocketMoments_Title => UiText.Get("RocketMoments.Title");
    public static string RocketMoments_Social => UiText.Get("RocketMoments.Social");

    public static string RocketMoments_Heading => UiText.Get("RocketMoments.Heading");

    public static string RocketMoments_Explanation =>
        UiText.Get("RocketMoments.Explanation");

    public static string RocketMoments_Older => UiText.Get("RocketMoments.Older");

    /// <summary>
    /// Launched and Profile both fill a "name" slot, under different keys.
    /// </summary>
    public static string RocketMoments_Launched(string name) =>
        UiText.Format("RocketMoments.Launched", ("name", name));

    public static string RocketMoments_Profile(string name) =>
        UiText.Format("RocketMoments.Profile", ("name", name));
    /// <summary>
    /// The tier labels are fixed keys. Suffixes such as 5 in Start5 are part of the key only, and
    /// no number is passed to a template.
    /// </summary>
    public static string LoungeTier_Start5 => UiText.Get("LoungeTier.Start5");
    public static string LoungeTier_Start7 => UiText.Get("LoungeTier.Start7");
    public static string LoungeTier_Start10 => UiText.Get("LoungeTier.Start10");
    public static string LoungeTier_Standard => UiText.Get("LoungeTier.Standard");
    public static string LoungeTier_Superior => UiText.Get("LoungeTier.Superior");
    public static string LoungeTier_Luxury => UiText.Get("LoungeTier.Luxury");
    public static string LoungeTier_Premium => UiText.Get("LoungeTier.Premium");
    public static string LoungeTier_Suite => UiText.Get("LoungeTier.Suite");
    public static string LoungeTier_Villa => UiText.Get("LoungeTier.Villa");
    public static string LoungeTier_Legacy => UiText.Get("LoungeTier.Legacy");
    /// <summary>
    /// Level is an int and points a long. Room and MemberSpeech take the same pair under different
    /// keys, while Next takes points alone.
    /// </summary>
    public static string LoungeProgress_Room(int level, long points) =>
        UiText.Format("LoungeProgress.Room", ("level", level), ("points", points));

    public static string LoungeProgress_Next(long points) =>
        UiText.Format("LoungeProgress.Next", ("points", points));

    public static string LoungeProgress_MemberSpeech(int level, long points) =>
        UiText.Format("LoungeProgress.MemberSpeech", ("level", level), ("points", points));

    /// <summary>
    /// The two end times are named dayEnd and weekEnd, matching the parameters. Today and week are
    /// longs passed unformatted.
    /// </summary>
    public static string LoungeProgress_Summary(
        long today, long week, DateTimeOffset dayEnd, DateTimeOffset weekEnd) =>
        UiText.Format(
            "LoungeProgress.Summary",
            ("today", today),
            ("week", week),
            ("dayEnd", dayEnd),
            ("weekEnd", weekEnd));

    /// <summary>
    /// TaskVoice and TaskCount send the same triple to different keys. For example, (3, 5, 10)
    /// becomes ("progress", 3L), ("target", 5L), ("points", 10L) in both.
    /// </summary>
    public static string LoungeProgress_TaskVoice(long progress, long target, long points) =>
        UiText.Format(
            "LoungeProgress.TaskVoice",
            ("progress", progress),
            ("target", target),
            ("points", points));

    public static string LoungeProgress_TaskCount(long progress, long target, long points) =>
        UiText.Format(
            "LoungeProgress.TaskCount",
            ("progress", progress),
            ("target", target),
            ("points", points));

    /// <summary>
    /// Gift and description are strings and quantity is an int, passed in that order.
    /// </summary>
    public static string LoungeProgress_RewardDescription(
        string gift, int quantity, string description) =>
        UiText.Format(
            "LoungeProgress.RewardDescription",
            ("gift", gift),
            ("quantity", quantity),
            ("description", description));

    /// <summary>
    /// The percent is passed as a bare int, so any percent sign has to come from the template text.
    /// </summary>
    public static string LoungeProgress_OwnerShare(int percent) =>
        UiText.Format("LoungeProgress.OwnerShare", ("percent", percent));

    /// <summary>
    /// Owner points are a decimal, unlike the long points taken by LoungeProgress_Room.
    /// </summary>
    public static string LoungeProgress_OwnerPoints(decimal points) =>
        UiText.Format("LoungeProgress.OwnerPoints", ("points", points));

    /// <summary>
    /// Today and week are longs and the rate is a decimal.
    /// </summary>
    public static string LoungeProgress_OwnerConsumption(long today, long week, decimal rate) =>
        UiText.Format(
            "LoungeProgress.OwnerConsumption",
            ("today", today),
            ("week", week),
            ("rate", rate));

    /// <summary>
    /// This is the widest call in the class, with six values. The date is already a string, points
    /// and rate are decimals, room and diamonds are longs, and level is an int.
    /// </summary>
    public static string LoungeProgress_OwnerSettlement(
        string date, decimal points, long room, long diamonds, decimal rate, int level) =>
        UiText.Format(
            "LoungeProgress.OwnerSettlement",
            ("date", date),
            ("points", points),
            ("room", room),
            ("diamonds", diamonds),
            ("rate", rate),
            ("level", level));

    /// <summary>
    /// BuyStock and Stock share the gift and quantity slots, and BuyStock adds a cost string.
    /// </summary>
    public static string LoungeProgress_BuyStock(string gift, int quantity, string cost) =>
        UiText.Format(
            "LoungeProgress.BuyStock",
            ("gift", gift),
            ("quantity", quantity),
            ("cost", cost));

    public static string LoungeProgress_Stock(string gift, int quantity) =>
        UiText.Format("LoungeProgress.Stock", ("gift", gift), ("quantity", quantity));

    /// <summary>
    /// Passes a DateTimeOffset named "at", like the rocket reset text, but under its own key.
    /// </summary>
    public static string LoungeProgress_Expiry(DateTimeOffset at) =>
        UiText.Format("LoungeProgress.Expiry", ("at", at));

    /// <summary>
    /// The price arrives as a string formatted by the caller, while the required level below is an
    /// int.
    /// </summary>
    public static string LoungeProgress_UnitPrice(string price) =>
        UiText.Format("LoungeProgress.UnitPrice", ("price", price));

    public static string LoungeProgress_RequiredLevel(int level) =>
        UiText.Format("LoungeProgress.RequiredLevel", ("level", level));

    /// <summary>
    /// The remaining progress labels and rule texts take no values, and each read calls UiText.Get
    /// with its fixed key.
    /// </summary>
    public static string LoungeProgress_HighestLevel => UiText.Get("LoungeProgress.HighestLevel");
    public static string LoungeProgress_JoinFirst => UiText.Get("LoungeProgress.JoinFirst");
    public static string LoungeProgress_NotStarted => UiText.Get("LoungeProgress.NotStarted");
    public static string LoungeProgress_Bag => UiText.Get("LoungeProgress.Bag");
    public static string LoungeProgress_OwnerRewards => UiText.Get("LoungeProgress.OwnerRewards");
    public static string LoungeProgress_DailyTasks => UiText.Get("LoungeProgress.DailyTasks");
    public static string LoungeProgress_MemberRewards => UiText.Get("LoungeProgress.MemberRewards");
    public static string LoungeProgress_Claim => UiText.Get("LoungeProgress.Claim");
    public static string LoungeProgress_Claimed => UiText.Get("LoungeProgress.Claimed");
    public static string LoungeProgress_ClaimGift => UiText.Get("LoungeProgress.ClaimGift");
    public static string LoungeProgress_Incomplete => UiText.Get("LoungeProgress.Incomplete");
    public static string LoungeProgress_ClubMembers => UiText.Get("LoungeProgress.ClubMembers");
    public static string LoungeProgress_NoMembers => UiText.Get("LoungeProgress.NoMembers");
    public static string LoungeProgress_MembershipRules => UiText.Get("LoungeProgress.MembershipRules");
    public static string LoungeProgress_ClubRules => UiText.Get("LoungeProgress.ClubRules");
    public static string LoungeProgress_EntryRules => UiText.Get("LoungeProgress.EntryRules");
    public static string LoungeProgress_Sounds => UiText.Get("LoungeProgress.Sounds");
    public static string LoungeProgress_Title => UiText.Get("LoungeProgress.Title");
    public static string LoungeProgress_OwnerRules => UiText.Get("LoungeProgress.OwnerRules");
    public static string LoungeProgress_OwnerFormula => UiText.Get("LoungeProgress.OwnerFormula");
    public static string LoungeProgress_OwnerRates => UiText.Get("LoungeProgress.OwnerRates");
}
