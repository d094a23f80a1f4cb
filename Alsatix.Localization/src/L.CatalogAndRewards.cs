/*
 * Maps fixed resource keys to interface text for client errors, person actions, reward screens and
 * catalog items, as one part of the partial class L. Properties with no arguments call UiText.Get
 * with their key on every read. Methods with arguments pass named values to UiText.Format, and two
 * count-taking methods use UiText.Plural instead. Nothing is cached or stored here, so each result
 * depends only on what UiText returns at the moment of the call.
 */
#nullable disable

using System;

namespace Alsatix.Localization;

/// <summary>
/// Type-safe access to language resources used by code-created interface text.
/// </summary>
public static partial class L
{
    /// <summary>
    /// Each key literal follows its property name with every underscore written as a dot, as in
    /// Client_Inbox_Failed and "Client.Inbox.Failed". The compiler does not check these literals,
    /// so renaming a property leaves its key unchanged, and a misspelled key still compiles.
    /// </summary>
    public static string Client_Inbox_Unreadable => UiText.Get("Client.Inbox.Unreadable");
    public static string Client_Inbox_RateLimited => UiText.Get("Client.Inbox.RateLimited");
    public static string Client_Inbox_Failed => UiText.Get("Client.Inbox.Failed");
    public static string Client_Tournament_LoadFailed => UiText.Get("Client.Tournament.LoadFailed");
    public static string Client_Tournament_Unreadable => UiText.Get("Client.Tournament.Unreadable");
    public static string Client_Social_MediaTooLarge => UiText.Get("Client.Social.MediaTooLarge");
    public static string Client_Social_SignIn => UiText.Get("Client.Social.SignIn");
    public static string Client_Social_RateLimited => UiText.Get("Client.Social.RateLimited");
    public static string Client_Social_Failed => UiText.Get("Client.Social.Failed");
    public static string Client_Social_Incomplete => UiText.Get("Client.Social.Incomplete");

    /// <summary>
    /// Every PersonAction entry before the seat methods is an expression-bodied property, so each
    /// read calls UiText.Get again rather than returning a stored string. A caller that keeps the
    /// result holds the text as it was when read.
    /// </summary>
    public static string PersonAction_Reply => UiText.Get("PersonAction.Reply");
    public static string PersonAction_Copy => UiText.Get("PersonAction.Copy");
    public static string PersonAction_React => UiText.Get("PersonAction.React");
    public static string PersonAction_Profile=> UiText.Get("PersonAction.Profile");
    public static string PersonAction_InvitePlay=> UiText.Get("PersonAction.InvitePlay");
    public static string PersonAction_FriendLounge => UiText.Get("PersonAction.FriendLounge");
    public static string PersonAction_FriendMatch => UiText.Get("PersonAction.FriendMatch");
    public static string PersonAction_Preferences => UiText.Get("PersonAction.Preferences");
    public static string PersonAction_Report => UiText.Get("PersonAction.Report");
    public static string PersonAction_Unfriend  => UiText.Get("PersonAction.Unfriend");
    public static string PersonAction_Block     => UiText.Get("PersonAction.Block");
    /// <summary>
    /// PersonAction_Accept and PersonAction_AcceptFriend read different keys, as do Reject and
    /// RejectRequest. Changing the text of one therefore leaves the other as it is.
    /// </summary>
    public static string PersonAction_Accept    => UiText.Get("PersonAction.Accept");
    public static string PersonAction_Reject    => UiText.Get("PersonAction.Reject");
    public static string PersonAction_RequestOptions => UiText.Get("PersonAction.RequestOptions");
    public static string PersonAction_AddFriend     => UiText.Get("PersonAction.AddFriend");
    public static string PersonAction_AcceptFriend  => UiText.Get("PersonAction.AcceptFriend");
    public static string PersonAction_RejectRequest => UiText.Get("PersonAction.RejectRequest");
    public static string PersonAction_Add           => UiText.Get("PersonAction.Add");
    /// <summary>
    /// The three Relation entries sit under the deeper key path "PersonAction.Relation", matching
    /// the extra underscore segment in their property names.
    /// </summary>
    public static string PersonAction_Relation_Friend => UiText.Get("PersonAction.Relation.Friend");
    public static string PersonAction_Relation_Outgoing => UiText.Get("PersonAction.Relation.Outgoing");
    public static string PersonAction_Relation_Incoming => UiText.Get("PersonAction.Relation.Incoming");
    public static string PersonAction_SendFriendRequest => UiText.Get("PersonAction.SendFriendRequest");
    public static string PersonAction_DismissInvitation => UiText.Get("PersonAction.DismissInvitation");
    public static string PersonAction_AcceptMic => UiText.Get("PersonAction.AcceptMic");
    public static string PersonAction_LeaveMic  => UiText.Get("PersonAction.LeaveMic");
    public static string PersonAction_Gift      => UiText.Get("PersonAction.Gift");
    /// <summary>
    /// Each mute and unmute pair (Local, Voice, Text and the plain one) reads its own key. A toggle
    /// control therefore has to pick the property for the current state itself, because none of
    /// these takes a flag.
    /// </summary>
    public static string PersonAction_UnmuteLocal => UiText.Get("PersonAction.UnmuteLocal");
    public static string PersonAction_MuteLocal  => UiText.Get("PersonAction.MuteLocal");
    public static string PersonAction_RemoveFromMic => UiText.Get("PersonAction.RemoveFromMic");
    public static string PersonAction_Unmute       => UiText.Get("PersonAction.Unmute");
    public static string PersonAction_UnmuteVoice  => UiText.Get("PersonAction.UnmuteVoice");
    public static string PersonAction_MuteVoice    => UiText.Get("PersonAction.MuteVoice");
    public static string PersonAction_UnmuteText   => UiText.Get("PersonAction.UnmuteText");
    public static string PersonAction_MuteText     => UiText.Get("PersonAction.MuteText");
    /// <summary>
    /// In the same way, Make and Remove for Moderator and Deputy, and Lock and Unlock for seats,
    /// are separate properties with no state argument.
    /// </summary>
    public static string PersonAction_RemoveModerator => UiText.Get("PersonAction.RemoveModerator");
    public static string PersonAction_MakeModerator   => UiText.Get("PersonAction.MakeModerator");
    public static string PersonAction_RemoveDeputy    => UiText.Get("PersonAction.RemoveDeputy");
    public static string PersonAction_MakeDeputy      => UiText.Get("PersonAction.MakeDeputy");
    public static string PersonAction_Ban      => UiText.Get("PersonAction.Ban");
    public static string PersonAction_TakeMic  => UiText.Get("PersonAction.TakeMic");
    public static string PersonAction_UnlockSeat => UiText.Get("PersonAction.UnlockSeat");
    public static string PersonAction_LockSeat   => UiText.Get("PersonAction.LockSeat");
    public static string PersonAction_DeleteComment => UiText.Get("PersonAction.DeleteComment");
    /// <summary>
    /// Unlike the properties above, the seat text needs a value. PersonAction_AcceptSeat(3) passes
    /// "PersonAction.AcceptSeat" with the pair ("seat", 3). The string "seat" is what names the
    /// value, not the C# parameter name.
    /// </summary>
    public static string PersonAction_AcceptSeat(int seat) =>
        UiText.Format("PersonAction.AcceptSeat", ("seat", seat));
    /// <summary>
    /// Uses the same pair name "seat" as AcceptSeat under a different key. No range is checked
    /// here, so a zero or negative seat number goes to UiText as given.
    /// </summary>
    public static string PersonAction_RequestSeat(int seat) =>
        UiText.Format("PersonAction.RequestSeat", ("seat", seat));
    /// <summary>
    /// The RewardContent entries without parameters are plain lookups; the ones that take values
    /// follow after the WeeklyGames entries.
    /// </summary>
    public static string RewardContent_Daily_Title => UiText.Get("RewardContent.Daily.Title");
    public static string RewardContent_Daily_Topup => UiText.Get("RewardContent.Daily.Topup");
    public static string RewardContent_Daily_Description => UiText.Get("RewardContent.Daily.Description");
    public static string RewardContent_Level_Claimed => UiText.Get("RewardContent.Level.Claimed");
    public static string RewardContent_Level_Progress => UiText.Get("RewardContent.Level.Progress");
    public static string RewardContent_Level_Regular => UiText.Get("RewardContent.Level.Regular");
    public static string RewardContent_Mission_Win => UiText.Get("RewardContent.Mission.Win");
    public static string RewardContent_Mission_Gift => UiText.Get("RewardContent.Mission.Gift");
    public static string RewardContent_Mission_Variety => UiText.Get("RewardContent.Mission.Variety");
    public static string RewardContent_Mission_Visit => UiText.Get("RewardContent.Mission.Visit");
    /// <summary>
    /// Each Requirement key is distinct from the mission title keys, for example
    /// "RewardContent.Mission.GiftRequirement" versus "RewardContent.Mission.Gift", so the two
    /// texts are looked up separately.
    /// </summary>
    public static string RewardContent_Mission_MatchRequirement => UiText.Get("RewardContent.Mission.MatchRequirement");
    public static string RewardContent_Mission_GiftRequirement => UiText.Get("RewardContent.Mission.GiftRequirement");
    public static string RewardContent_Mission_XpRequirement => UiText.Get("RewardContent.Mission.XpRequirement");
    public static string RewardContent_Mission_VisitRequirement => UiText.Get("RewardContent.Mission.VisitRequirement");
    public static string RewardContent_Mission_VarietyRequirement => UiText.Get("RewardContent.Mission.VarietyRequirement");
    public static string RewardContent_Mission_Reset => UiText.Get("RewardContent.Mission.Reset");
    public static string RewardContent_Activity_Title => UiText.Get("RewardContent.Activity.Title");
    public static string RewardContent_Activity_Rules => UiText.Get("RewardContent.Activity.Rules");
    public static string RewardContent_Activity_Frozen => UiText.Get("RewardContent.Activity.Frozen");
    public static string RewardContent_WeeklyGames_Title => UiText.Get("RewardContent.WeeklyGames.Title");
    public static string RewardContent_WeeklyGames_Description => UiText.Get("RewardContent.WeeklyGames.Description");
    /// <summary>
    /// RewardContent_Level_Title(7) sends the key "RewardContent.Level.Title" with the pair
    /// ("level", 7). Because level is an int, a long level value needs an explicit cast here,
    /// unlike Rewards_UnlockLevel, which takes a long.
    /// </summary>
    public static string RewardContent_Level_Title(int level) =>
        UiText.Format("RewardContent.Level.Title", ("level", level));

    /// <summary>
    /// Uses the same ("level", level) pair as Level_Title under a different key, so the two level
    /// texts can differ while taking identical input.
    /// </summary>
    public static string RewardContent_Level_MilestoneTitle(int level) =>
        UiText.Format("RewardContent.Level.MilestoneTitle", ("level", level));

    /// <summary>
    /// Takes a title string rather than a number and passes it on as ("title", title) without
    /// looking anything up for it; a string returned by RewardContent_Level_MilestoneTitle can be
    /// passed here. With nullable checking disabled, no warning flags a null title.
    /// </summary>
    public static string RewardContent_Level_Milestone(string title) =>
        UiText.Format("RewardContent.Level.Milestone", ("title", title));

    /// <summary>
    /// Count-based text goes to UiText.Plural as the key plus the bare count, with no named pairs.
    /// RewardContent_Mission_Play(5) calls Plural("RewardContent.Mission.Play", 5), and how the
    /// count selects a form is left to UiText.
    /// </summary>
    public static string RewardContent_Mission_Play(long count) =>
        UiText.Plural("RewardContent.Mission.Play", count);

    /// <summary>
    /// Sends its goal through Format as a named "target" pair rather than through Plural, so no
    /// count-based form choice is requested here.
    /// </summary>
    public static string RewardContent_Mission_Xp(int target) =>
        UiText.Format("RewardContent.Mission.Xp", ("target", target));

    /// <summary>
    /// Passes the stage as a named pair; Trail_Title(2) sends ("stage", 2) under
    /// "RewardContent.Trail.Title".
    /// </summary>
    public static string RewardContent_Trail_Title(int stage) =>
        UiText.Format("RewardContent.Trail.Title", ("stage", stage));

    /// <summary>
    /// The second Plural user in this file. Its long count lets callers pass values beyond the int
    /// range without a cast.
    /// </summary>
    public static string RewardContent_Trail_Description(long count) =>
        UiText.Plural("RewardContent.Trail.Description", count);

    /// <summary>
    /// The WeeklyXp Title and Description share the "target" pair name and the int type, so one
    /// target value can feed both texts.
    /// </summary>
    public static string RewardContent_WeeklyXp_Title(int target) =>
        UiText.Format("RewardContent.WeeklyXp.Title", ("target", target));

    public static string RewardContent_WeeklyXp_Description(int target) =>
        UiText.Format("RewardContent.WeeklyXp.Description", ("target", target));

    /// <summary>
    /// Sends three values as separate named pairs: RewardContent_Activity_Amount(1500, 4, 10)
    /// passes ("gold", 1500L), ("level", 4) and ("bonus", 10). Gold is long while level and bonus
    /// are int, so an int gold converts implicitly but a long bonus needs a cast.
    /// </summary>
    public static string RewardContent_Activity_Amount(long gold, int level, int bonus) =>
        UiText.Format("RewardContent.Activity.Amount", ("gold", gold), ("level", level), ("bonus", bonus));

    /// <summary>
    /// Swapping the paid and earned arguments at a call site swaps which value is paired with each
    /// name; the labels stay the same, and the compiler cannot catch the swap because both are
    /// ints.
    /// </summary>
    public static string RewardContent_Activity_Paid(int paid, int earned) =>
        UiText.Format("RewardContent.Activity.Paid", ("paid", paid), ("earned", earned));

    /// <summary>
    /// No Rewards property takes arguments, so text that needs a number, a string or a time comes
    /// from the Rewards methods further on.
    /// </summary>
    public static string Rewards_WeekEmpty => UiText.Get("Rewards.WeekEmpty");
    public static string Rewards_Ready => UiText.Get("Rewards.Ready");
    public static string Rewards_Coming => UiText.Get("Rewards.Coming");
    public static string Rewards_LevelsEmpty => UiText.Get("Rewards.LevelsEmpty");
    public static string Rewards_Title => UiText.Get("Rewards.Title");
    public static string Rewards_Today => UiText.Get("Rewards.Today");
    public static string Rewards_Week => UiText.Get("Rewards.Week");
    public static string Rewards_Levels => UiText.Get("Rewards.Levels");
    public static string Rewards_DailyMissions => UiText.Get("Rewards.DailyMissions");
    public static string Rewards_CompleteMissions => UiText.Get("Rewards.CompleteMissions");
    public static string Rewards_CompleteHeading => UiText.Get("Rewards.CompleteHeading");
    public static string Rewards_Trail => UiText.Get("Rewards.Trail");
    public static string Rewards_WeeklyGoals => UiText.Get("Rewards.WeeklyGoals");
    public static string Rewards_Ranking => UiText.Get("Rewards.Ranking");
    public static string Rewards_RocketMoments => UiText.Get("Rewards.RocketMoments");
    public static string Rewards_XpCards => UiText.Get("Rewards.XpCards");
    public static string Rewards_CompleteTitle => UiText.Get("Rewards.CompleteTitle");
    public static string Rewards_CompletePay => UiText.Get("Rewards.CompletePay");
    /// <summary>
    /// HideClaimed, HideXpHelp and HideHowItCounts are fixed texts with no title, unlike
    /// Rewards_HideDetails and Rewards_ShowDetails, which each take one.
    /// </summary>
    public static string Rewards_HideClaimed => UiText.Get("Rewards.HideClaimed");
    public static string Rewards_HideXpHelp => UiText.Get("Rewards.HideXpHelp");
    public static string Rewards_XpHelpTitle => UiText.Get("Rewards.XpHelpTitle");
    public static string Rewards_HowItCounts => UiText.Get("Rewards.HowItCounts");
    public static string Rewards_HideHowItCounts => UiText.Get("Rewards.HideHowItCounts");
    /// <summary>
    /// TitleEarned, TitleNext and TitleLater are three separate keys. A caller picks one, and the
    /// chosen string can be passed as the state argument of Rewards_TitleSpeech.
    /// </summary>
    public static string Rewards_TitleEarned => UiText.Get("Rewards.TitleEarned");
    public static string Rewards_TitleNext => UiText.Get("Rewards.TitleNext");
    public static string Rewards_TitleLater => UiText.Get("Rewards.TitleLater");
    public static string Rewards_AdOptional => UiText.Get("Rewards.AdOptional");
    public static string Rewards_AdPlaying => UiText.Get("Rewards.AdPlaying");
    public static string Rewards_Collected => UiText.Get("Rewards.Collected");
    public static string Rewards_Details => UiText.Get("Rewards.Details");
    public static string Rewards_Play => UiText.Get("Rewards.Play");
    public static string Rewards_Claim => UiText.Get("Rewards.Claim");
    public static string Rewards_Lounges => UiText.Get("Rewards.Lounges");
    public static string Rewards_PreviousStage => UiText.Get("Rewards.PreviousStage");
    public static string Rewards_Less => UiText.Get("Rewards.Less");
    public static string Rewards_More => UiText.Get("Rewards.More");
    public static string Rewards_NotEligible => UiText.Get("Rewards.NotEligible");
    public static string Rewards_Insufficient => UiText.Get("Rewards.Insufficient");
    public static string Rewards_XpHelp => UiText.Get("Rewards.XpHelp");

    /// <summary>
    /// ConfirmCompletion takes (price, count, rewards) while CompletionDetails takes (count, price,
    /// rewards). Positional arguments must follow each method's own order, because the two strings,
    /// price and rewards, can be swapped without any compile error.
    /// </summary>
    public static string Rewards_ConfirmCompletion(string price, int count, string rewards) =>
        UiText.Format("Rewards.ConfirmCompletion", ("price", price), ("count", count), ("rewards", rewards));

    /// <summary>
    /// The pair names label each value, whatever their order. Both completion methods send the same
    /// three names, "count", "price" and "rewards", under different keys.
    /// </summary>
    public static string Rewards_CompletionDetails(int count, string price, string rewards) =>
        UiText.Format("Rewards.CompletionDetails", ("count", count), ("price", price), ("rewards", rewards));

    /// <summary>
    /// Sends only ("count", count), so this text is built from the count alone, without price or
    /// rewards.
    /// </summary>
    public static string Rewards_CompletionBrief(int count) =>
        UiText.Format("Rewards.CompletionBrief", ("count", count));

    /// <summary>
    /// Takes the amount as a string that the caller has already formatted, so choices such as digit
    /// grouping are made before this call, not here.
    /// </summary>
    public static string Rewards_Balance(string amount) =>
        UiText.Format("Rewards.Balance", ("amount", amount));

    /// <summary>
    /// CompleteButton and CompleteSpeech pass the same price string under two keys, so the button
    /// label and the speech text can differ.
    /// </summary>
    public static string Rewards_CompleteButton(string price) =>
        UiText.Format("Rewards.CompleteButton", ("price", price));

    public static string Rewards_CompleteSpeech(string price) =>
        UiText.Format("Rewards.CompleteSpeech", ("price", price));

    /// <summary>
    /// Takes done and total as strings, so the caller decides how they are formatted.
    /// Rewards_Progress("3", "5") passes ("done", "3") and ("total", "5").
    /// </summary>
    public static string Rewards_Progress(string done, string total) =>
        UiText.Format("Rewards.Progress", ("done", done), ("total", total));

    /// <summary>
    /// Takes the progress as a finished string, such as the result of Rewards_Progress, plus a
    /// DateTimeOffset passed as the "time" value. How that time is rendered is left to
    /// UiText.Format.
    /// </summary>
    public static string Rewards_ProgressReset(string progress, DateTimeOffset time) =>
        UiText.Format("Rewards.ProgressReset", ("progress", progress), ("time", time));

    /// <summary>
    /// Has the same inputs and pair names as ProgressReset and differs only in its key.
    /// </summary>
    public static string Rewards_ProgressEnds(string progress, DateTimeOffset time) =>
        UiText.Format("Rewards.ProgressEnds", ("progress", progress), ("time", time));

    /// <summary>
    /// Takes a long count but sends it through Format as a named "count" pair, unlike the two
    /// methods that use Plural.
    /// </summary>
    public static string Rewards_ClaimedCount(long count) =>
        UiText.Format("Rewards.ClaimedCount", ("count", count));

    /// <summary>
    /// Combines an int level, a title and a state string. The state is passed through as given;
    /// this method does no lookup for it.
    /// </summary>
    public static string Rewards_TitleSpeech(int level, string title, string state) =>
        UiText.Format("Rewards.TitleSpeech", ("level", level), ("title", title), ("state", state));

    /// <summary>
    /// AdTitle and AdButton send the same "reward" pair under separate keys, and
    /// Rewards_ClaimBundle uses the "reward" name as well.
    /// </summary>
    public static string Rewards_AdTitle(string reward) =>
        UiText.Format("Rewards.AdTitle", ("reward", reward));

    public static string Rewards_AdButton(string reward) =>
        UiText.Format("Rewards.AdButton", ("reward", reward));

    /// <summary>
    /// A plain lookup placed among the ad formatters. Rewards_AdSpeech accepts any string as its
    /// action, so this text can be passed there.
    /// </summary>
    public static string Rewards_AdWatch => UiText.Get("Rewards.AdWatch");

    /// <summary>
    /// Passes action and summary as named pairs. Both are strings, so the compiler does not check
    /// their order at a call site.
    /// </summary>
    public static string Rewards_AdSpeech(string action, string summary) =>
        UiText.Format("Rewards.AdSpeech", ("action", action), ("summary", summary));

    public static string Rewards_ClaimBundle(string reward) =>
        UiText.Format("Rewards.ClaimBundle", ("reward", reward));

    /// <summary>
    /// MissionSpeech, ActionSpeech and GoSpeech all take a title but in different positions:
    /// (title, state, reward), (action, title, reward) and (action, title). A call copied from one
    /// to another with the same argument order would shift the values.
    /// </summary>
    public static string Rewards_MissionSpeech(string title, string state, string reward) =>
        UiText.Format("Rewards.MissionSpeech", ("title", title), ("state", state), ("reward", reward));

    public static string Rewards_ActionSpeech(string action, string title, string reward) =>
        UiText.Format("Rewards.ActionSpeech", ("action", action), ("title", title), ("reward", reward));

    public static string Rewards_GoSpeech(string action, string title) =>
        UiText.Format("Rewards.GoSpeech", ("action", action), ("title", title));

    /// <summary>
    /// HideDetails and ShowDetails take the same title under two keys, so a toggle has to pick the
    /// method that matches its current state.
    /// </summary>
    public static string Rewards_HideDetails(string title) =>
        UiText.Format("Rewards.HideDetails", ("title", title));

    public static string Rewards_ShowDetails(string title) =>
        UiText.Format("Rewards.ShowDetails", ("title", title));

    /// <summary>
    /// Accepts a long, so int levels convert implicitly; Rewards_UnlockLevel(12) passes ("level",
    /// 12L).
    /// </summary>
    public static string Rewards_UnlockLevel(long level) =>
        UiText.Format("Rewards.UnlockLevel", ("level", level));
    /// <summary>
    /// Descriptions and item titles use the separate key prefixes "Catalog.Description" and
    /// "Catalog.Title", so a description and a title are always separate lookups.
    /// </summary>
    public static string Catalog_Description_DiceSkin => UiText.Get("Catalog.Description.DiceSkin");
    public static string Catalog_Description_TokenSkin => UiText.Get("Catalog.Description.TokenSkin");
    public static string Catalog_Description_DominoSkin => UiText.Get("Catalog.Description.DominoSkin");
    public static string Catalog_Description_JackarooSkin => UiText.Get("Catalog.Description.JackarooSkin");
    public static string Catalog_Description_WallDecor => UiText.Get("Catalog.Description.WallDecor");
    public static string Catalog_Description_RoomTheme => UiText.Get("Catalog.Description.RoomTheme");
    public static string Catalog_Description_RoyalVehicle => UiText.Get("Catalog.Description.RoyalVehicle");
    public static string Catalog_Description_ChatBubble => UiText.Get("Catalog.Description.ChatBubble");
    public static string Catalog_Description_ProfileCard => UiText.Get("Catalog.Description.ProfileCard");
    public static string Catalog_Description_EntryEffect => UiText.Get("Catalog.Description.EntryEffect");
    public static string Catalog_Description_CouncilGift => UiText.Get("Catalog.Description.CouncilGift");
    /// <summary>
    /// The three Unavailable entries are plain lookups; none takes the item or a reason as an
    /// argument.
    /// </summary>
    public static string Catalog_Unavailable_Fragments => UiText.Get("Catalog.Unavailable.Fragments");
    public static string Catalog_Unavailable_Tools => UiText.Get("Catalog.Unavailable.Tools");
    public static string Catalog_Unavailable_Gifts => UiText.Get("Catalog.Unavailable.Gifts");
    public static string Catalog_Number_Description => UiText.Get("Catalog.Number.Description");
    public static string Catalog_Recharge_Title => UiText.Get("Catalog.Recharge.Title");
    public static string Catalog_Recharge_Description => UiText.Get("Catalog.Recharge.Description");
    /// <summary>
    /// Takes the number as a string, so any leading zeros or grouping set by the caller reach
    /// Format as given. A numeric value must be converted to a string first.
    /// </summary>
    public static string Catalog_Number_Title(string number) => UiText.Format("Catalog.Number.Title", ("number", number));
    /// <summary>
    /// Catalog_Xp_Description(250, 1000) passes ("xp", 250L) and ("total", 1000L). Nothing here
    /// relates the two values, so xp is not checked against total.
    /// </summary>
    public static string Catalog_Xp_Description(long xp, long total) => UiText.Format("Catalog.Xp.Description", ("xp", xp), ("total", total));

    /// <summary>
    /// There is one title property per item, so a title is reached by property name; nothing in
    /// this file maps an item id to its title.
    /// </summary>
    public static string Catalog_Title_DiceWood => UiText.Get("Catalog.Title.DiceWood");
    public static string Catalog_Title_DiceJade => UiText.Get("Catalog.Title.DiceJade");
    public static string Catalog_Title_TokenPearl => UiText.Get("Catalog.Title.TokenPearl");
    public static string Catalog_Title_TokenCrown => UiText.Get("Catalog.Title.TokenCrown");
    public static string Catalog_Title_BubbleOcean => UiText.Get("Catalog.Title.BubbleOcean");
    public static string Catalog_Title_BubbleRose => UiText.Get("Catalog.Title.BubbleRose");
    public static string Catalog_Title_CardAurora => UiText.Get("Catalog.Title.CardAurora");
    public static string Catalog_Title_CardRoyal => UiText.Get("Catalog.Title.CardRoyal");
    public static string Catalog_Title_EntryStars => UiText.Get("Catalog.Title.EntryStars");
    public static string Catalog_Title_EntryGarden => UiText.Get("Catalog.Title.EntryGarden");
    public static string Catalog_Title_DominoPearl => UiText.Get("Catalog.Title.DominoPearl");
    public static string Catalog_Title_DominoSand => UiText.Get("Catalog.Title.DominoSand");
    public static string Catalog_Title_JackarooJade => UiText.Get("Catalog.Title.JackarooJade");
    public static string Catalog_Title_JackarooPearl => UiText.Get("Catalog.Title.JackarooPearl");
    public static string Catalog_Title_WallGarden => UiText.Get("Catalog.Title.WallGarden");
    public static string Catalog_Title_WallMoon => UiText.Get("Catalog.Title.WallMoon");
    public static string Catalog_Title_RoomPalace => UiText.Get("Catalog.Title.RoomPalace");
    public static string Catalog_Title_RoomOasis => UiText.Get("Catalog.Title.RoomOasis");
    public static string Catalog_Title_VehicleCarriage => UiText.Get("Catalog.Title.VehicleCarriage");
    public static string Catalog_Title_VehicleAirship => UiText.Get("Catalog.Title.VehicleAirship");
    public static string Catalog_Title_VehicleSportscar => UiText.Get("Catalog.Title.VehicleSportscar");
    public static string Catalog_Title_RoomPromotionWeek => UiText.Get("Catalog.Title.RoomPromotionWeek");
    public static string Catalog_Title_StyleFragment => UiText.Get("Catalog.Title.StyleFragment");
    public static string Catalog_Title_AvatarCrown => UiText.Get("Catalog.Title.AvatarCrown");
    public static string Catalog_Title_FrameGold => UiText.Get("Catalog.Title.FrameGold");
    public static string Catalog_Title_BoardOcean => UiText.Get("Catalog.Title.BoardOcean");
    public static string Catalog_Title_BoardSunset => UiText.Get("Catalog.Title.BoardSunset");
    public static string Catalog_Title_StickerJoy => UiText.Get("Catalog.Title.StickerJoy");
    public static string Catalog_Title_LudoGoldenDie => UiText.Get("Catalog.Title.LudoGoldenDie");
    public static string Catalog_Title_LudoRocket => UiText.Get("Catalog.Title.LudoRocket");
    /// <summary>
    /// The five XpCard titles are separate keys with no level argument, so each card tier reads its
    /// own entry.
    /// </summary>
    public static string Catalog_Title_XpCardCopper => UiText.Get("Catalog.Title.XpCardCopper");
    public static string Catalog_Title_XpCardBronze => UiText.Get("Catalog.Title.XpCardBronze");
    public static string Catalog_Title_XpCardSilver => UiText.Get("Catalog.Title.XpCardSilver");
    public static string Catalog_Title_XpCardGold => UiText.Get("Catalog.Title.XpCardGold");
    public static string Catalog_Title_XpCardRoyal => UiText.Get("Catalog.Title.XpCardRoyal");
    /// <summary>
    /// The titles from Rose onward use single-word keys directly under "Catalog.Title", with no
    /// category segment in the name, unlike entries such as DiceWood or VehicleCarriage.
    /// </summary>
    public static string Catalog_Title_Rose => UiText.Get("Catalog.Title.Rose");
    public static string Catalog_Title_Heart => UiText.Get("Catalog.Title.Heart");
    public static string Catalog_Title_Crown => UiText.Get("Catalog.Title.Crown");
    public static string Catalog_Title_Castle => UiText.Get("Catalog.Title.Castle");
    public static string Catalog_Title_Star => UiText.Get("Catalog.Title.Star");
    public static string Catalog_Title_Coffee => UiText.Get("Catalog.Title.Coffee");
    public static string Catalog_Title_Cake => UiText.Get("Catalog.Title.Cake");
    public static string Catalog_Title_Bouquet => UiText.Get("Catalog.Title.Bouquet");
    public static string Catalog_Title_Balloon => UiText.Get("Catalog.Title.Balloon");
    public static string Catalog_Title_Peace => UiText.Get("Catalog.Title.Peace");
    public static string Catalog_Title_Warrior => UiText.Get("Catalog.Title.Warrior");
    public static string Catalog_Title_Tea => UiText.Get("Catalog.Title.Tea");
    public static string Catalog_Title_Sunset => UiText.Get("Catalog.Title.Sunset");
    public static string Catalog_Title_Fireworks => UiText.Get("Catalog.Title.Fireworks");
    public static string Catalog_Title_Tambourine => UiText.Get("Catalog.Title.Tambourine");
    public static string Catalog_Title_Speedboat => UiText.Get("Catalog.Title.Speedboat");
    public static string Catalog_Title_Nice => UiText.Get("Catalog.Title.Nice");
    public static string Catalog_Title_Light => UiText.Get("Catalog.Title.Light");
    public static string Catalog_Title_Flame => UiText.Get("Catalog.Title.Flame");
    /// <summary>
    /// Like every entry here, it reads its key on each access. Adding an entry means writing both
    /// the property and its matching key literal.
    /// </summary>
    public static string Catalog_Title_Fruit => UiText.Get("Catalog.Title.Fruit");
}
