/*
 * Turns fixed text keys into user-facing strings for Windows updates, tournament scheduling,
 * lounge invites and gifts, Scopa and Estimation card games, safety review and sound cues. Every
 * member hands a hard-coded key to UiText. Members without inputs are read-only properties that
 * call UiText.Get. Members with inputs are methods that call UiText.Format with the key and a set
 * of (name, value) pairs. No member keeps state, checks its arguments or calls another member of
 * L, so all members can be called in any order.
 */
namespace Alsatix.Localization
{
    public static partial class L
    {
        /// <summary>
        /// As an expression-bodied getter, each read calls UiText.Get again and returns whatever it
        /// gives at that moment. L stores nothing, so a caller that keeps the returned string keeps
        /// that one result only.
        /// </summary>
        public static string WindowsUpdate_Current => UiText.Get("WindowsUpdate.Current");
        /// <summary>
        /// The size is a double and goes to UiText.Format unchanged, with no rounding or unit
        /// change here. A value such as 12.3456 is passed exactly as given. Version is passed on as
        /// received and is not checked for null or empty.
        /// </summary>
        public static string WindowsUpdate_Available(string version, double size)
        {
            return UiText.Format("WindowsUpdate.Available", ("version", version), ("size", size));
        }
        public static string WindowsUpdate_Ready => UiText.Get("WindowsUpdate.Ready");
        public static string WindowsUpdate_Download => UiText.Get("WindowsUpdate.Download");
        public static string WindowsUpdate_Checking => UiText.Get("WindowsUpdate.Checking");
        public static string WindowsUpdate_Failed => UiText.Get("WindowsUpdate.Failed");
        public static string WindowsUpdate_Install => UiText.Get("WindowsUpdate.Install");
        public static string WindowsUpdate_Verified => UiText.Get("WindowsUpdate.Verified");
        /// <summary>
        /// Percent is not clamped. Values such as 150 or -5 reach UiText.Format as given, so any 0
        /// to 100 limit has to be kept by the caller.
        /// </summary>
        public static string WindowsUpdate_Progress(int percent)
        {
            return UiText.Format("WindowsUpdate.Progress", ("percent", percent));
        }
        public static string WindowsUpdate_Cancelled => UiText.Get("WindowsUpdate.Cancelled");
        /// <summary>
        /// These three mode labels are plain keys. TournamentSchedule_Policy takes its mode as an
        /// already formed string, not as one of these properties, so the caller turns a mode into
        /// text before passing it.
        /// </summary>
        public static string TournamentSchedule_ModeScheduled => UiText.Get("TournamentSchedule.ModeScheduled");
        public static string TournamentSchedule_ModeTarget => UiText.Get("TournamentSchedule.ModeTarget");
        public static string TournamentSchedule_ModeBoth => UiText.Get("TournamentSchedule.ModeBoth");
        /// <summary>
        /// Queued, Waitlist, WaitlistReady, Registered, Ready and Missed are separate keys. Each
        /// read returns only the text for that key, and nothing here picks a status for the caller.
        /// </summary>
        public static string TournamentSchedule_Queued => UiText.Get("TournamentSchedule.Queued");
        public static string TournamentSchedule_Waitlist => UiText.Get("TournamentSchedule.Waitlist");
        public static string TournamentSchedule_WaitlistReady => UiText.Get("TournamentSchedule.WaitlistReady");
        public static string TournamentSchedule_Registered => UiText.Get("TournamentSchedule.Registered");
        public static string TournamentSchedule_Ready => UiText.Get("TournamentSchedule.Ready");
        public static string TournamentSchedule_Missed => UiText.Get("TournamentSchedule.Missed");
        /// <summary>
        /// Five counts go out as five named pairs in a fixed order. For example, (12, 16, 4, 10, 2)
        /// yields ("registered",12), ("target",16), ("remaining",4), ("ready",10) and
        /// ("waiting",2). No count is derived from or checked against another here. The caller must
        /// supply values that agree with each other.
        /// </summary>
        public static string TournamentSchedule_Progress(int registered, int target, int remaining, int ready, int waiting)
        {
            return UiText.Format("TournamentSchedule.Progress", ("registered", registered), ("target", target), ("remaining", remaining), ("ready", ready), ("waiting", waiting));
        }
        /// <summary>
        /// The deadline arrives as a finished string, so date formatting happens before this call.
        /// Mode is also a string, while minimum, minutes and matches are ints passed unchanged.
        /// Zero or negative numbers are not rejected.
        /// </summary>
        public static string TournamentSchedule_Policy(string mode, int minimum, int minutes, string deadline, int matches)
        {
            return UiText.Format("TournamentSchedule.Policy", ("mode", mode), ("minimum", minimum), ("minutes", minutes), ("deadline", deadline), ("matches", matches));
        }
        /// <summary>
        /// Used and maximum are not compared. A call with used 3 and maximum 2 still produces the
        /// pairs ("used",3) and ("maximum",2) with no error.
        /// </summary>
        public static string TournamentSchedule_ExtensionPolicy(int minutes, int maximum, int used)
        {
            return UiText.Format("TournamentSchedule.ExtensionPolicy", ("minutes", minutes), ("maximum", maximum), ("used", used));
        }
        public static string TournamentSchedule_CancelPolicy => UiText.Get("TournamentSchedule.CancelPolicy");
        /// <summary>
        /// The date is passed as a ready string under the placeholder name "date". Culture and time
        /// zone formatting stay with the caller.
        /// </summary>
        public static string TournamentSchedule_CheckInEnd(string date)
        {
            return UiText.Format("TournamentSchedule.CheckInEnd", ("date", date));
        }
        /// <summary>
        /// The position goes on unchanged, so whether the first place is 0 or 1 is fixed by whoever
        /// computes it.
        /// </summary>
        public static string TournamentSchedule_WaitPosition(int position)
        {
            return UiText.Format("TournamentSchedule.WaitPosition", ("position", position));
        }
        /// <summary>
        /// These labels for confirmation, search, round filter and paging are fixed texts. They
        /// take no counts or names.
        /// </summary>
        public static string TournamentSchedule_ConfirmAttendance => UiText.Get("TournamentSchedule.ConfirmAttendance");
        public static string TournamentSchedule_SearchParticipants => UiText.Get("TournamentSchedule.SearchParticipants");
        public static string TournamentSchedule_AllRounds => UiText.Get("TournamentSchedule.AllRounds");
        public static string TournamentSchedule_PreviousPage => UiText.Get("TournamentSchedule.PreviousPage");
        public static string TournamentSchedule_NextPage => UiText.Get("TournamentSchedule.NextPage");
        /// <summary>
        /// For page 3 of 10 the pairs are ("page",3) and ("pages",10). Nothing enforces page ≤
        /// pages or treats pages = 0 specially, so a call with (1, 0) is passed through as it
        /// stands.
        /// </summary>
        public static string TournamentSchedule_Page(int page, int pages)
        {
            return UiText.Format("TournamentSchedule.Page", ("page", page), ("pages", pages));
        }
        /// <summary>
        /// These notice and action labels each map to one key. The underscore in a property name
        /// lines up with a dot in the key only because each literal is written that way; nothing
        /// converts one into the other.
        /// </summary>
        public static string TournamentSchedule_MyFixture => UiText.Get("TournamentSchedule.MyFixture");
        public static string TournamentSchedule_JoinWaitlist => UiText.Get("TournamentSchedule.JoinWaitlist");
        public static string TournamentSchedule_CheckInNotice => UiText.Get("TournamentSchedule.CheckInNotice");
        public static string TournamentSchedule_StartedNotice => UiText.Get("TournamentSchedule.StartedNotice");
        public static string TournamentSchedule_ExtendedNotice => UiText.Get("TournamentSchedule.ExtendedNotice");
        public static string TournamentSchedule_CancelledNotice => UiText.Get("TournamentSchedule.CancelledNotice");
        /// <summary>
        /// These error keys have three dotted segments. Renaming a property leaves the key
        /// untouched because the key is a string literal.
        /// </summary>
        public static string Account_Error_DeviceBanned => UiText.Get("Account.Error.DeviceBanned");
        public static string Account_Error_DeviceAccountLimit => UiText.Get("Account.Error.DeviceAccountLimit");
        public static string Account_Error_IntegrityRequired => UiText.Get("Account.Error.IntegrityRequired");
        /// <summary>
        /// These four Growth errors and the daily reward message below are plain lookups with no
        /// inputs. Any decision about when they apply is made outside L.
        /// </summary>
        public static string Growth_Error_DeviceClaimed => UiText.Get("Growth.Error.DeviceClaimed");
        public static string Growth_Error_Integrity => UiText.Get("Growth.Error.Integrity");
        public static string Growth_Error_GiftLocked => UiText.Get("Growth.Error.GiftLocked");
        public static string Growth_Error_GiftsFrozen => UiText.Get("Growth.Error.GiftsFrozen");
        public static string RewardContent_Daily_DeviceClaimed => UiText.Get("RewardContent.Daily.DeviceClaimed");
        /// <summary>
        /// The invite and cancel labels are fixed. InviteToSeat below differs only by carrying the
        /// seat number.
        /// </summary>
        public static string PersonAction_InviteMic => UiText.Get("PersonAction.InviteMic");
        public static string PersonAction_CancelMicInvite => UiText.Get("PersonAction.CancelMicInvite");
        /// <summary>
        /// The seat is an int passed unchanged under the name "seat". Seat numbering, from 0 or
        /// from 1, comes from the caller.
        /// </summary>
        public static string PersonAction_InviteToSeat(int seat)
        {
            return UiText.Format("PersonAction.InviteToSeat", ("seat", seat));
        }
        /// <summary>
        /// Title and TitleSeat use different keys. A caller that has a seat number picks TitleSeat,
        /// and one without a seat number picks Title. This method never falls back to the other
        /// key.
        /// </summary>
        public static string LoungeInvite_Title(string name)
        {
            return UiText.Format("LoungeInvite.Title", ("name", name));
        }
        public static string LoungeInvite_TitleSeat(string name, int seat)
        {
            return UiText.Format("LoungeInvite.TitleSeat", ("name", name), ("seat", seat));
        }
        /// <summary>
        /// Seconds are not converted to minutes here. A value of 90 is passed as 90, and any
        /// countdown ticking is done by the caller, which calls again with the new number.
        /// </summary>
        public static string LoungeInvite_Remaining(int seconds)
        {
            return UiText.Format("LoungeInvite.Remaining", ("seconds", seconds));
        }
        public static string LoungeInvite_Accept => UiText.Get("LoungeInvite.Accept");
        public static string LoungeInvite_Decline => UiText.Get("LoungeInvite.Decline");
        public static string LoungeInvite_NotToday => UiText.Get("LoungeInvite.NotToday");
        /// <summary>
        /// The title string is passed unchanged, including null or empty values.
        /// </summary>
        public static string LoungeInvite_Announcement(string title)
        {
            return UiText.Format("LoungeInvite.Announcement", ("title", title));
        }
        public static string LoungeInvite_Ended => UiText.Get("LoungeInvite.Ended");
        /// <summary>
        /// Sent, Withdrawn and Declined each take only a name and use the same placeholder name
        /// "name". They differ only in their keys.
        /// </summary>
        public static string LoungeInvite_Sent(string name)
        {
            return UiText.Format("LoungeInvite.Sent", ("name", name));
        }
        public static string LoungeInvite_Withdrawn(string name)
        {
            return UiText.Format("LoungeInvite.Withdrawn", ("name", name));
        }
        public static string LoungeInvite_Declined(string name)
        {
            return UiText.Format("LoungeInvite.Declined", ("name", name));
        }
        /// <summary>
        /// Seat is an int under the placeholder name "seat", the same name used by InviteToSeat and
        /// TitleSeat.
        /// </summary>
        public static string LoungeInvite_ChoosePerson(int seat)
        {
            return UiText.Format("LoungeInvite.ChoosePerson", ("seat", seat));
        }
        /// <summary>
        /// Nobody, Invited, DeclineSent and NotTodaySent further down are fixed confirmation texts.
        /// Each read looks up its key anew.
        /// </summary>
        public static string LoungeInvite_Nobody => UiText.Get("LoungeInvite.Nobody");
        public static string LoungeInvite_Invited => UiText.Get("LoungeInvite.Invited");
        /// <summary>
        /// Each council rejection reason has its own key. Callers map a failure to one of these
        /// properties; L does not map codes.
        /// </summary>
        public static string CouncilError_InviteUnsupported => UiText.Get("CouncilError.InviteUnsupported");
        public static string CouncilError_InvitesClosed => UiText.Get("CouncilError.InvitesClosed");
        public static string CouncilError_AlreadyInvited => UiText.Get("CouncilError.AlreadyInvited");
        public static string CouncilError_InviteCooling => UiText.Get("CouncilError.InviteCooling");
        public static string CouncilError_InviteEnded => UiText.Get("CouncilError.InviteEnded");
        public static string CouncilError_NoFreeSeat => UiText.Get("CouncilError.NoFreeSeat");
        public static string CouncilError_AlreadySeated => UiText.Get("CouncilError.AlreadySeated");
        public static string CouncilError_RequestCooling => UiText.Get("CouncilError.RequestCooling");
        public static string CouncilError_InviteTooFast => UiText.Get("CouncilError.InviteTooFast");
        /// <summary>
        /// The setting title and its description are two separate keys, read independently.
        /// </summary>
        public static string Security_SeatInvites => UiText.Get("Security.SeatInvites");
        public static string Security_SeatInvitesDescription => UiText.Get("Security.SeatInvitesDescription");
        /// <summary>
        /// These speech option labels and the explanation are fixed keys. LoungeSpeech_Chosen below
        /// takes the chosen option as text rather than as one of these properties.
        /// </summary>
        public static string LoungeSpeech_Title => UiText.Get("LoungeSpeech.Title");
        public static string LoungeSpeech_All => UiText.Get("LoungeSpeech.All");
        public static string LoungeSpeech_Grouped => UiText.Get("LoungeSpeech.Grouped");
        public static string LoungeSpeech_Important => UiText.Get("LoungeSpeech.Important");
        public static string LoungeSpeech_Explanation => UiText.Get("LoungeSpeech.Explanation");
        public static string LoungeSpeech_Chosen(string choice)
        {
            return UiText.Format("LoungeSpeech.Chosen", ("choice", choice));
        }
        /// <summary>
        /// Count and last are sent together. A call with count 0 and a null last is still
        /// formatted, since neither value is checked here.
        /// </summary>
        public static string LoungeAnnouncement_Comments(int count, string last)
        {
            return UiText.Format("LoungeAnnouncement.Comments", ("count", count), ("last", last));
        }
        /// <summary>
        /// EnteredMany and LeftMany take only a count. Singular or plural wording is left to the
        /// text stored for the key.
        /// </summary>
        public static string LoungeAnnouncement_EnteredMany(int count)
        {
            return UiText.Format("LoungeAnnouncement.EnteredMany", ("count", count));
        }
        public static string LoungeAnnouncement_LeftMany(int count)
        {
            return UiText.Format("LoungeAnnouncement.LeftMany", ("count", count));
        }
        /// <summary>
        /// Count is a string rather than an int, so the caller decides its exact text before the
        /// call. This method does no numeric formatting.
        /// </summary>
        public static string Navigation_BadgeNew(string count)
        {
            return UiText.Format("Navigation.BadgeNew", ("count", count));
        }
        public static string LoungeInvite_DeclineSent => UiText.Get("LoungeInvite.DeclineSent");
        public static string LoungeInvite_NotTodaySent => UiText.Get("LoungeInvite.NotTodaySent");
        /// <summary>
        /// Names come in as one combined string. Any joining of several supporters happens before
        /// this call.
        /// </summary>
        public static string LoungeRoom_TopSupporters(string names)
        {
            return UiText.Format("LoungeRoom.TopSupporters", ("names", names));
        }
        /// <summary>
        /// PressToSend, TopUp and BalanceUnknown are fixed labels.
        /// </summary>
        public static string LoungeGifts_PressToSend => UiText.Get("LoungeGifts.PressToSend");
        public static string LoungeGifts_TopUp => UiText.Get("LoungeGifts.TopUp");
        /// <summary>
        /// Gold and diamonds arrive as preformatted strings, so digit grouping or abbreviation is
        /// done by the caller.
        /// </summary>
        public static string LoungeGifts_Balance(string gold, string diamonds)
        {
            return UiText.Format("LoungeGifts.Balance", ("gold", gold), ("diamonds", diamonds));
        }
        public static string LoungeGifts_BalanceUnknown => UiText.Get("LoungeGifts.BalanceUnknown");
        /// <summary>
        /// The gift and the name are strings, and count is an int passed as given. For example,
        /// ("Rose", 5, "Sam") yields ("gift","Rose"), ("count",5) and ("name","Sam").
        /// </summary>
        public static string LoungeGifts_SendSpeech(string gift, int count, string name)
        {
            return UiText.Format("LoungeGifts.SendSpeech", ("gift", gift), ("count", count), ("name", name));
        }
        /// <summary>
        /// Level is an int passed unchanged, with no lower or upper bound applied here.
        /// </summary>
        public static string LoungeGifts_Level(int level)
        {
            return UiText.Format("LoungeGifts.Level", ("level", level));
        }
        /// <summary>
        /// These keyboard help texts and microphone messages are fixed keys with no inputs.
        /// </summary>
        public static string WindowsKeyboard_HelpWriting => UiText.Get("WindowsKeyboard.HelpWriting");
        public static string WindowsKeyboard_HelpMessages => UiText.Get("WindowsKeyboard.HelpMessages");
        public static string WindowsKeyboard_NoMessages => UiText.Get("WindowsKeyboard.NoMessages");
        /// <summary>
        /// The number is passed as the caller gives it. This method does not check whether a
        /// message exists at that number.
        /// </summary>
        public static string WindowsKeyboard_NoMessageAt(int number)
        {
            return UiText.Format("WindowsKeyboard.NoMessageAt", ("number", number));
        }
        public static string WindowsKeyboard_HelpMicrophoneEverywhere => UiText.Get("WindowsKeyboard.HelpMicrophoneEverywhere");
        public static string WindowsKeyboard_MicrophoneNeedsSeat => UiText.Get("WindowsKeyboard.MicrophoneNeedsSeat");
        public static string WindowsKeyboard_MicrophoneNowhere => UiText.Get("WindowsKeyboard.MicrophoneNowhere");
        /// <summary>
        /// These review labels for pending, approve, reject, urgency and overdue are fixed lookups.
        /// </summary>
        public static string Safety_ImagePending => UiText.Get("Safety.ImagePending");
        public static string Safety_ApproveImage => UiText.Get("Safety.ApproveImage");
        public static string Safety_RejectImage => UiText.Get("Safety.RejectImage");
        public static string Safety_Urgent => UiText.Get("Safety.Urgent");
        public static string Safety_Normal => UiText.Get("Safety.Normal");
        public static string Safety_Overdue => UiText.Get("Safety.Overdue");
        public static string Safety_Urgency => UiText.Get("Safety.Urgency");
        /// <summary>
        /// The due date is a ready string under the placeholder name "date", as in
        /// TournamentSchedule_CheckInEnd.
        /// </summary>
        public static string Safety_ReviewDue(string date)
        {
            return UiText.Format("Safety.ReviewDue", ("date", date));
        }
        public static string Safety_ContentRejected => UiText.Get("Safety.ContentRejected");
        /// <summary>
        /// Plain and fifteen variants use separate keys for the game name and the rules. Choosing
        /// the variant is the caller's job.
        /// </summary>
        public static string Games_Scopa => UiText.Get("Games.Scopa");
        public static string Games_ScopaFifteen => UiText.Get("Games.ScopaFifteen");
        public static string Scopa_Rules => UiText.Get("Scopa.Rules");
        public static string Scopa_RulesFifteen => UiText.Get("Scopa.RulesFifteen");
        public static string Scopa_SessionChanged => UiText.Get("Scopa.SessionChanged");
        /// <summary>
        /// A play to the table carries name and card. A capture adds the captured cards as one
        /// string, so listing them happens before the call.
        /// </summary>
        public static string Scopa_PlayedToTable(string name, string card)
        {
            return UiText.Format("Scopa.PlayedToTable", ("name", name), ("card", card));
        }
        public static string Scopa_PlayedCapture(string name, string card, string cards)
        {
            return UiText.Format("Scopa.PlayedCapture", ("name", name), ("card", card), ("cards", cards));
        }
        /// <summary>
        /// The count of ways is an int passed unchanged. Zero or one is not rejected here.
        /// </summary>
        public static string Scopa_ManyWays(string card, int count)
        {
            return UiText.Format("Scopa.ManyWays", ("card", card), ("count", count));
        }
        /// <summary>
        /// Sweep, Leftover and RoundStarted take a single value each, and none is checked.
        /// </summary>
        public static string Scopa_Sweep(string name)
        {
            return UiText.Format("Scopa.Sweep", ("name", name));
        }
        public static string Scopa_Leftover(string name)
        {
            return UiText.Format("Scopa.Leftover", ("name", name));
        }
        public static string Scopa_RoundStarted(int round)
        {
            return UiText.Format("Scopa.RoundStarted", ("round", round));
        }
        public static string Scopa_TableEmpty => UiText.Get("Scopa.TableEmpty");
        /// <summary>
        /// The table cards arrive as one string. The empty case has its own property,
        /// Scopa_TableEmpty, and this method does not switch to it when cards is empty.
        /// </summary>
        public static string Scopa_OnTable(string cards)
        {
            return UiText.Format("Scopa.OnTable", ("cards", cards));
        }
        public static string Scopa_Deck(int count)
        {
            return UiText.Format("Scopa.Deck", ("count", count));
        }
        /// <summary>
        /// ScoreItem formats one name and points pair. Score takes a single finished string, and L
        /// does not join ScoreItem results itself.
        /// </summary>
        public static string Scopa_ScoreItem(string name, int points)
        {
            return UiText.Format("Scopa.ScoreItem", ("name", name), ("points", points));
        }
        public static string Scopa_Score(string scores)
        {
            return UiText.Format("Scopa.Score", ("scores", scores));
        }
        /// <summary>
        /// Item is a plain string. The Scopa_Item* properties below also return strings, so their
        /// values fit this parameter by type.
        /// </summary>
        public static string Scopa_Award(string item, string name)
        {
            return UiText.Format("Scopa.Award", ("item", item), ("name", name));
        }
        public static string Scopa_ItemCards => UiText.Get("Scopa.ItemCards");
        public static string Scopa_ItemDiamonds => UiText.Get("Scopa.ItemDiamonds");
        public static string Scopa_ItemSevens => UiText.Get("Scopa.ItemSevens");
        public static string Scopa_ItemSevenOfDiamonds => UiText.Get("Scopa.ItemSevenOfDiamonds");
        public static string Scopa_ItemSweeps => UiText.Get("Scopa.ItemSweeps");
        public static string Scopa_ItemRound => UiText.Get("Scopa.ItemRound");
        public static string Scopa_ItemTotal => UiText.Get("Scopa.ItemTotal");
        public static string Scopa_Tie => UiText.Get("Scopa.Tie");
        public static string Scopa_YourTeam => UiText.Get("Scopa.YourTeam");
        public static string Scopa_OtherTeam => UiText.Get("Scopa.OtherTeam");
        /// <summary>
        /// First and second are two separate names. Joining them with a word is left to the text
        /// for the key, unlike Scopa_And, which returns just a joining word for callers that build
        /// lists.
        /// </summary>
        public static string Scopa_TeamOf(string first, string second)
        {
            return UiText.Format("Scopa.TeamOf", ("first", first), ("second", second));
        }
        public static string Scopa_Partner => UiText.Get("Scopa.Partner");
        /// <summary>
        /// The count is an int passed unchanged to the "count" placeholder.
        /// </summary>
        public static string Scopa_SeatSweeps(int count)
        {
            return UiText.Format("Scopa.SeatSweeps", ("count", count));
        }
        public static string Scopa_And => UiText.Get("Scopa.And");
        /// <summary>
        /// RoundOver and RoundTitle below each pass the round number unchanged under the name
        /// "round".
        /// </summary>
        public static string Scopa_RoundOver(int round)
        {
            return UiText.Format("Scopa.RoundOver", ("round", round));
        }
        public static string Scopa_LeaveTitle => UiText.Get("Scopa.LeaveTitle");
        /// <summary>
        /// These table labels for practice modes, rules and prompts are fixed keys.
        /// </summary>
        public static string ScopaTable_Practice => UiText.Get("ScopaTable.Practice");
        public static string ScopaTable_PracticeFifteen => UiText.Get("ScopaTable.PracticeFifteen");
        public static string ScopaTable_Rules => UiText.Get("ScopaTable.Rules");
        public static string ScopaTable_PressRule => UiText.Get("ScopaTable.PressRule");
        /// <summary>
        /// Round and deck are two ints. For example, (2, 18) yields ("round",2) and ("deck",18).
        /// The deck count is not checked against any limit.
        /// </summary>
        public static string ScopaTable_Badge(int round, int deck)
        {
            return UiText.Format("ScopaTable.Badge", ("round", round), ("deck", deck));
        }
        /// <summary>
        /// Points and cards are passed as given. Negative values are not filtered.
        /// </summary>
        public static string ScopaTable_Seat(int points, int cards)
        {
            return UiText.Format("ScopaTable.Seat", ("points", points), ("cards", cards));
        }
        public static string ScopaTable_ChooseCapture => UiText.Get("ScopaTable.ChooseCapture");
        /// <summary>
        /// The capture cards come as one prepared string, as in Scopa_PlayedCapture.
        /// </summary>
        public static string ScopaTable_TakeAction(string cards)
        {
            return UiText.Format("ScopaTable.TakeAction", ("cards", cards));
        }
        public static string ScopaTable_RoundTitle(int round)
        {
            return UiText.Format("ScopaTable.RoundTitle", ("round", round));
        }
        public static string ScopaTable_NextNow => UiText.Get("ScopaTable.NextNow");
        /// <summary>
        /// NextIn takes seconds, and NextNow is a separate key. Switching to NextNow when the time
        /// runs out is left to the caller; this method still formats a value of 0.
        /// </summary>
        public static string ScopaTable_NextIn(int seconds)
        {
            return UiText.Format("ScopaTable.NextIn", ("seconds", seconds));
        }
        /// <summary>
        /// These entry screen texts cover modes, introductions, rules headings and unsupported
        /// cases. Each is a separate key, and the fifteen variants are parallel keys.
        /// </summary>
        public static string ScopaEntry_Heading => UiText.Get("ScopaEntry.Heading");
        public static string ScopaEntry_Intro => UiText.Get("ScopaEntry.Intro");
        public static string ScopaEntry_Mode => UiText.Get("ScopaEntry.Mode");
        public static string ScopaEntry_ModeMatch => UiText.Get("ScopaEntry.ModeMatch");
        public static string ScopaEntry_ModeFifteen => UiText.Get("ScopaEntry.ModeFifteen");
        public static string ScopaEntry_ModeSpeech => UiText.Get("ScopaEntry.ModeSpeech");
        public static string ScopaEntry_IntroFifteen => UiText.Get("ScopaEntry.IntroFifteen");
        public static string ScopaEntry_PlayersSpeech => UiText.Get("ScopaEntry.PlayersSpeech");
        public static string ScopaEntry_FourTeams => UiText.Get("ScopaEntry.FourTeams");
        public static string ScopaEntry_Rules => UiText.Get("ScopaEntry.Rules");
        public static string ScopaEntry_RulesHeading => UiText.Get("ScopaEntry.RulesHeading");
        public static string ScopaEntry_RulesHeadingFifteen => UiText.Get("ScopaEntry.RulesHeadingFifteen");
        public static string ScopaEntry_RulesOrigin => UiText.Get("ScopaEntry.RulesOrigin");
        public static string ScopaEntry_RulesOriginFifteen => UiText.Get("ScopaEntry.RulesOriginFifteen");
        public static string ScopaEntry_Unsupported => UiText.Get("ScopaEntry.Unsupported");
        public static string ScopaEntry_FifteenUnsupported => UiText.Get("ScopaEntry.FifteenUnsupported");
        public static string GameActions_Scopa => UiText.Get("GameActions.Scopa");
        /// <summary>
        /// Xp and total are long while count is an int, so an amount above the int range, such as
        /// 3000000000, passes through unchanged. Total is not checked against xp.
        /// </summary>
        public static string OfficialInbox_XpGift(int count, long xp, long total)
        {
            return UiText.Format("OfficialInbox.XpGift", ("count", count), ("xp", xp), ("total", total));
        }
        /// <summary>
        /// These cue names return text for a key, not audio. The numbered Xo marks are two separate
        /// keys.
        /// </summary>
        public static string SoundCue_SalonCrocodileTooth => UiText.Get("SoundCue.SalonCrocodileTooth");
        public static string SoundCue_SalonCrocodileBite => UiText.Get("SoundCue.SalonCrocodileBite");
        public static string SoundCue_SalonBombFuse => UiText.Get("SoundCue.SalonBombFuse");
        public static string SoundCue_SalonBombExplosion => UiText.Get("SoundCue.SalonBombExplosion");
        public static string SoundCue_SalonFruitCut => UiText.Get("SoundCue.SalonFruitCut");
        public static string SoundCue_SalonXoMark1 => UiText.Get("SoundCue.SalonXoMark1");
        public static string SoundCue_SalonXoMark2 => UiText.Get("SoundCue.SalonXoMark2");
        public static string SoundCue_SalonSpyOut => UiText.Get("SoundCue.SalonSpyOut");
        public static string SoundCue_SalonGuessRight => UiText.Get("SoundCue.SalonGuessRight");
        public static string SoundCue_SalonGuessWrong => UiText.Get("SoundCue.SalonGuessWrong");
        /// <summary>
        /// These game action labels are fixed lookups.
        /// </summary>
        public static string LoungeGame_Join => UiText.Get("LoungeGame.Join");
        public static string LoungeGame_Open => UiText.Get("LoungeGame.Open");
        public static string LoungeGame_Begin => UiText.Get("LoungeGame.Begin");
        public static string LoungeGame_NewRound => UiText.Get("LoungeGame.NewRound");
        public static string LoungeGame_Rules => UiText.Get("LoungeGame.Rules");
        /// <summary>
        /// Vehicle catalog titles and their entry sound cues are paired by subject, but they sit
        /// under separate keys with no link in code.
        /// </summary>
        public static string Catalog_Title_VehicleLion => UiText.Get("Catalog.Title.VehicleLion");
        public static string Catalog_Title_VehicleJet => UiText.Get("Catalog.Title.VehicleJet");
        public static string Catalog_Title_VehicleDragon => UiText.Get("Catalog.Title.VehicleDragon");
        public static string SoundCue_EntryLion => UiText.Get("SoundCue.EntryLion");
        public static string SoundCue_EntryDragon => UiText.Get("SoundCue.EntryDragon");
        public static string SoundCue_EntryJet => UiText.Get("SoundCue.EntryJet");
        /// <summary>
        /// The haptics title, switch label and description are three independent keys.
        /// </summary>
        public static string Settings_Haptics_Title => UiText.Get("Settings.Haptics.Title");
        public static string Settings_Haptics_Switch => UiText.Get("Settings.Haptics.Switch");
        public static string Settings_Haptics_Description => UiText.Get("Settings.Haptics.Description");
        public static string Preview_Entrance => UiText.Get("Preview.Entrance");
        /// <summary>
        /// The Estimation game name, rules, NoTrump and Pass are fixed lookups.
        /// </summary>
        public static string Games_Estimation => UiText.Get("Games.Estimation");
        public static string Estimation_Rules => UiText.Get("Estimation.Rules");
        public static string Estimation_NoTrump => UiText.Get("Estimation.NoTrump");
        /// <summary>
        /// Tricks is an int and trump is a string. Estimation_NoTrump returns a string, so it fits
        /// the trump parameter by type. For example, (5, text) yields ("tricks",5) and
        /// ("trump",text).
        /// </summary>
        public static string Estimation_CallText(int tricks, string trump)
        {
            return UiText.Format("Estimation.CallText", ("tricks", tricks), ("trump", trump));
        }
        public static string Estimation_Pass => UiText.Get("Estimation.Pass");
        /// <summary>
        /// Call is a string, so a result of Estimation_CallText fits it by type. The name is passed
        /// unchanged.
        /// </summary>
        public static string Estimation_CallerSet(string name, string call)
        {
            return UiText.Format("Estimation.CallerSet", ("name", name), ("call", call));
        }
        /// <summary>
        /// Only the winner's name is passed. Deciding which seat took the trick happens before this
        /// call.
        /// </summary>
        public static string Estimation_TrickTo(string name)
        {
            return UiText.Format("Estimation.TrickTo", ("name", name));
        }
    }
}
