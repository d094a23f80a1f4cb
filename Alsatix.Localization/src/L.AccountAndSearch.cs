/*
 * Gives each user-interface text a static member of L, so callers can write L.Search_Ready instead
 * of a key string. Members without parameters are expression-bodied properties that call
 * UiText.Get with a dotted key. Members with parameters call UiText.Format with the key plus
 * (name, value) tuples. Home_OfficialUnread calls UiText.Plural with a count. The class holds no
 * state and needs no call order, and every result comes from UiText. In each member here the key
 * is the member name with underscores turned into dots, so Account_Storage_RestoreFailed reads
 * "Account.Storage.RestoreFailed".
 */
using System;
using System.Text.Json;

namespace Alsatix.Localization;

public static partial class L
{
    /// <summary>
    /// Passes the provider argument under the placeholder name "provider" without checking it for
    /// null or empty, so whatever UiText.Format does with such a value is what the caller gets. The
    /// name is a string literal. Renaming the C# parameter leaves it unchanged, and the compiler
    /// never checks it against anything.
    /// </summary>
    public static string Account_UnlinkTitle(string provider)
    {
        return UiText.Format("Account.UnlinkTitle", ("provider", provider));
    }
    /// <summary>
    /// Sends two named values, "label" and "value", in that order. Each tuple carries its own name,
    /// so the placeholders are paired by name rather than by argument position.
    /// </summary>
    public static string MatchStart_Description(string label, string value)
    {
        return UiText.Format("MatchStart.Description", ("label", label), ("value", value));
    }

    /// <summary>
    /// This is the only member here that goes through UiText.Plural. The count is handed over as a
    /// long with no range check, so a value of zero or a negative one reaches UiText unchanged.
    /// This method picks no plural form itself.
    /// </summary>
    public static string Home_OfficialUnread(long count)
    {
        return UiText.Plural("Home.OfficialUnread", count);
    }

    /// <summary>
    /// Each of these is a property, not a field. Every read calls UiText.Get again, and nothing is
    /// cached in this class. A caller that stores the returned string keeps that value even if a
    /// later read gives different text.
    /// </summary>
    public static string TimeControl_Move30 => UiText.Get("TimeControl.Move30");
    public static string TimeControl_Move60 => UiText.Get("TimeControl.Move60");
    public static string TimeControl_Move90 => UiText.Get("TimeControl.Move90");
    public static string TimeControl_Chess5 => UiText.Get("TimeControl.Chess5");
    public static string TimeControl_Chess10 => UiText.Get("TimeControl.Chess10");
    public static string TimeControl_Chess15Increment => UiText.Get("TimeControl.Chess15Increment");
    public static string TimeControl_None => UiText.Get("TimeControl.None");
    /// <summary>
    /// Speech_Six is a single fixed key and is not part of the numbered series that follows.
    /// </summary>
    public static string Speech_Six => UiText.Get("Speech.Six");
    /// <summary>
    /// There are seven numbered keys, Speech.Persian0 through Speech.Persian6, each with its own
    /// property. No member here maps a number to one of them, so any code that turns a value into
    /// one of these keys has to pick the property itself.
    /// </summary>
    public static string Speech_Persian0 => UiText.Get("Speech.Persian0");
    public static string Speech_Persian1 => UiText.Get("Speech.Persian1");
    public static string Speech_Persian2 => UiText.Get("Speech.Persian2");
    public static string Speech_Persian3 => UiText.Get("Speech.Persian3");
    public static string Speech_Persian4 => UiText.Get("Speech.Persian4");
    public static string Speech_Persian5 => UiText.Get("Speech.Persian5");
    public static string Speech_Persian6 => UiText.Get("Speech.Persian6");
    /// <summary>
    /// Speech.Double0 through Speech.Double6 is a second numbered series of seven, laid out like
    /// the Persian one. No indexer or lookup by number exists here, so adding an eighth entry means
    /// adding another property by hand.
    /// </summary>
    public static string Speech_Double0 => UiText.Get("Speech.Double0");
    public static string Speech_Double1 => UiText.Get("Speech.Double1");
    public static string Speech_Double2 => UiText.Get("Speech.Double2");
    public static string Speech_Double3 => UiText.Get("Speech.Double3");
    public static string Speech_Double4 => UiText.Get("Speech.Double4");
    public static string Speech_Double5 => UiText.Get("Speech.Double5");
    public static string Speech_Double6 => UiText.Get("Speech.Double6");
    /// <summary>
    /// Passes "high" and "low" as named values. Swapping the two arguments at a call site is not
    /// caught by the compiler, because both are strings.
    /// </summary>
    public static string Speech_Pair(string high, string low) =>
        UiText.Format("Speech.Pair", ("high", high), ("low", low));
    /// <summary>
    /// Same shape as Speech_Pair, but it reads the key "Speech.PersianPair". The two methods differ
    /// only in that key.
    /// </summary>
    public static string Speech_PersianPair(string high, string low) =>
        UiText.Format("Speech.PersianPair", ("high", high), ("low", low));
    /// <summary>
    /// These game-entry keys are plain lookups with no arguments.
    /// </summary>
    public static string GameEntry_ChessDescription => UiText.Get("GameEntry.ChessDescription");
    public static string GameEntry_FivesRules => UiText.Get("GameEntry.FivesRules");
    public static string GameEntry_StandardRules => UiText.Get("GameEntry.StandardRules");
    public static string GameEntry_TeamRules => UiText.Get("GameEntry.TeamRules");
    public static string GameEntry_ChessPractice => UiText.Get("GameEntry.ChessPractice");
    public static string GameEntry_TeamPractice => UiText.Get("GameEntry.TeamPractice");
    public static string GameEntry_DominoPractice => UiText.Get("GameEntry.DominoPractice");
    /// <summary>
    /// MatchStart_Notice takes no values, while the four MatchStart term methods below each take
    /// long amounts.
    /// </summary>
    public static string MatchStart_Notice => UiText.Get("MatchStart.Notice");
    /// <summary>
    /// Passes win and loss as raw long values, so this class does no number formatting. For
    /// example, FreeTerms(50, 20) sends ("win", 50) and ("loss", 20) to UiText.Format. Digit
    /// grouping and localized digits, if any, come from UiText.Format.
    /// </summary>
    public static string MatchStart_FreeTerms(long win, long loss) =>
        UiText.Format("MatchStart.FreeTerms", ("win", win), ("loss", loss));
    /// <summary>
    /// Three named amounts are passed: entry, win and loss. For example, PaidTerms(100, 180, 100)
    /// sends ("entry", 100), ("win", 180) and ("loss", 100). No check here ties win to entry, and
    /// no check rejects a negative amount.
    /// </summary>
    public static string MatchStart_PaidTerms(long entry, long win, long loss) =>
        UiText.Format("MatchStart.PaidTerms", ("entry", entry), ("win", win), ("loss", loss));
    /// <summary>
    /// Only the loss amount is passed. Any other amount the text might show has to be fixed in the
    /// template itself, because this method sends nothing else.
    /// </summary>
    public static string MatchStart_EveryoneTerms(long loss) =>
        UiText.Format("MatchStart.EveryoneTerms", ("loss", loss));
    /// <summary>
    /// Only the entry amount is passed. This is the counterpart of EveryoneTerms, which sends only
    /// the loss amount.
    /// </summary>
    public static string MatchStart_EntryOnlyTerms(long entry) =>
        UiText.Format("MatchStart.EntryOnlyTerms", ("entry", entry));
    /// <summary>
    /// These are the short search labels and actions. Each is a separate key even where two names
    /// look close, for example Search_Refresh here and Common_Refresh further down.
    /// </summary>
    public static string Search_Searching => UiText.Get("Search.Searching");
    public static string Search_WatchMatch => UiText.Get("Search.WatchMatch");
    public static string Search_ShowResult => UiText.Get("Search.ShowResult");
    public static string Search_Resume => UiText.Get("Search.Resume");
    public static string Search_Refresh => UiText.Get("Search.Refresh");
    public static string Search_Reconnect => UiText.Get("Search.Reconnect");
    public static string Search_Again => UiText.Get("Search.Again");
    public static string Search_CancelPrevious => UiText.Get("Search.CancelPrevious");
    public static string Search_CancelWaiting => UiText.Get("Search.CancelWaiting");
    /// <summary>
    /// The "Detail" keys are separate entries from the short labels, such as Search.Ready and
    /// Search.ReadyDetail. Changing one of them does not change the other.
    /// </summary>
    public static string Search_PendingDetail => UiText.Get("Search.PendingDetail");
    public static string Search_SaveFailedDetail => UiText.Get("Search.SaveFailedDetail");
    public static string Search_UpdateFailedDetail => UiText.Get("Search.UpdateFailedDetail");
    public static string Search_CheckingDetail => UiText.Get("Search.CheckingDetail");
    public static string Search_ReadyDetail => UiText.Get("Search.ReadyDetail");
    public static string Search_EliminatedDetail => UiText.Get("Search.EliminatedDetail");
    public static string Search_WithdrawnDetail => UiText.Get("Search.WithdrawnDetail");
    public static string Search_CancelledDetail => UiText.Get("Search.CancelledDetail");
    public static string Search_FinishedDetail => UiText.Get("Search.FinishedDetail");
    public static string Search_AccountDetail => UiText.Get("Search.AccountDetail");
    public static string Search_DisconnectedDetail => UiText.Get("Search.DisconnectedDetail");
    /// <summary>
    /// More short search messages follow. Search_Unconfirmed is a different key from
    /// Security_Unconfirmed and Privacy_Unconfirmed, even though the names match after the prefix.
    /// </summary>
    public static string Search_Unconfirmed => UiText.Get("Search.Unconfirmed");
    public static string Search_NotEnoughGold => UiText.Get("Search.NotEnoughGold");
    public static string Search_GetGold => UiText.Get("Search.GetGold");
    public static string Search_Cancelled => UiText.Get("Search.Cancelled");
    public static string Search_CheckCancellation => UiText.Get("Search.CheckCancellation");
    public static string Search_SignIn => UiText.Get("Search.SignIn");
    public static string Search_WaitingConnection => UiText.Get("Search.WaitingConnection");
    public static string Search_UpdateFailed => UiText.Get("Search.UpdateFailed");
    public static string Search_CheckingTable => UiText.Get("Search.CheckingTable");
    public static string Search_Ready => UiText.Get("Search.Ready");
    public static string Search_ParticipationEnded => UiText.Get("Search.ParticipationEnded");
    public static string Search_MatchCancelled => UiText.Get("Search.MatchCancelled");
    public static string Search_MatchEnded => UiText.Get("Search.MatchEnded");
    public static string Search_TableReady => UiText.Get("Search.TableReady");
    public static string Search_OpenAccount => UiText.Get("Search.OpenAccount");
    /// <summary>
    /// Common_Back uses the "Common" prefix even though it sits among the Search members. Its key
    /// is "Common.Back", not a Search key.
    /// </summary>
    public static string Common_Back => UiText.Get("Common.Back");
    /// <summary>
    /// There are four search-title keys, one per game family named in the property.
    /// </summary>
    public static string Search_DominoTitle => UiText.Get("Search.DominoTitle");
    public static string Search_ChessTitle => UiText.Get("Search.ChessTitle");
    public static string Search_LudoTitle => UiText.Get("Search.LudoTitle");
    public static string Search_SnakesTitle => UiText.Get("Search.SnakesTitle");
    /// <summary>
    /// These game-name keys are read as plain strings. Games_Unsupported is just another key here,
    /// and no code in this class decides when it is used.
    /// </summary>
    public static string Games_LudoRocketsTeams => UiText.Get("Games.LudoRocketsTeams");
    public static string Games_LudoRockets => UiText.Get("Games.LudoRockets");
    public static string Games_LudoTeams => UiText.Get("Games.LudoTeams");
    public static string Games_DominoFives => UiText.Get("Games.DominoFives");
    public static string Games_MilleTeams => UiText.Get("Games.MilleTeams");
    public static string Games_BackgammonMahbusa => UiText.Get("Games.BackgammonMahbusa");
    public static string Games_BackgammonThirtyOne => UiText.Get("Games.BackgammonThirtyOne");
    public static string Games_Unsupported => UiText.Get("Games.Unsupported");
    /// <summary>
    /// These error texts are plain lookups. Which error a caller shows is decided outside this
    /// class.
    /// </summary>
    public static string Errors_GameUpdateRequired => UiText.Get("Errors.GameUpdateRequired");
    public static string Errors_OpenCurrentAccount => UiText.Get("Errors.OpenCurrentAccount");
    public static string Errors_MatchViewMissing => UiText.Get("Errors.MatchViewMissing");
    /// <summary>
    /// Result_Won, Result_Lost and Result_Draw are three independent keys. Nothing here derives one
    /// from another or from a score.
    /// </summary>
    public static string Result_Won => UiText.Get("Result.Won");
    public static string Result_Lost => UiText.Get("Result.Lost");
    public static string Result_Draw => UiText.Get("Result.Draw");
    /// <summary>
    /// Invitation_New takes no arguments, unlike the three Invitation methods further down, which
    /// each take two names.
    /// </summary>
    public static string Invitation_New => UiText.Get("Invitation.New");

    /// <summary>
    /// The seats value is an int and game is a string, and both are passed unchanged under "game"
    /// and "seats". For example, PreparingTable("Domino", 4) sends ("game", "Domino") and ("seats",
    /// 4).
    /// </summary>
    public static string Search_PreparingTable(string game, int seats) =>
        UiText.Format("Search.PreparingTable", ("game", game), ("seats", seats));

    /// <summary>
    /// Search.ReadyTable takes only the game name. It differs from the Search.Ready and
    /// Search.TableReady properties, which take no values.
    /// </summary>
    public static string Search_ReadyTable(string game) =>
        UiText.Format("Search.ReadyTable", ("game", game));

    /// <summary>
    /// The target is passed as an int with no range check, so a value of zero or a negative one
    /// goes through to UiText.Format as given.
    /// </summary>
    public static string Games_FarkleTarget(int target) =>
        UiText.Format("Games.FarkleTarget", ("target", target));

    /// <summary>
    /// Passes "sender" first and "game" second. Invitation_Watch below has the same shape but a
    /// different key.
    /// </summary>
    public static string Invitation_Table(string sender, string game) =>
        UiText.Format("Invitation.Table", ("sender", sender), ("game", game));

    /// <summary>
    /// This matches Invitation_Table in its arguments and differs only in the key,
    /// "Invitation.Watch".
    /// </summary>
    public static string Invitation_Watch(string sender, string game) =>
        UiText.Format("Invitation.Watch", ("sender", sender), ("game", game));

    /// <summary>
    /// The second value here is named "lounge", not "game". A template written for the Table or
    /// Watch texts would find no "game" value in what this method passes.
    /// </summary>
    public static string Invitation_Lounge(string sender, string lounge) =>
        UiText.Format("Invitation.Lounge", ("sender", sender), ("lounge", lounge));
    /// <summary>
    /// Account keys use three-part names such as Account.Storage.RestoreFailed, and the property
    /// name mirrors all three parts with underscores.
    /// </summary>
    public static string Account_Storage_RestoreFailed => UiText.Get("Account.Storage.RestoreFailed");
    public static string Account_Connection_Managed => UiText.Get("Account.Connection.Managed");
    public static string Account_Connection_SignOutFirst => UiText.Get("Account.Connection.SignOutFirst");
    public static string Account_Connection_InvalidAddress => UiText.Get("Account.Connection.InvalidAddress");
    public static string Account_Switch_SignOutFirst => UiText.Get("Account.Switch.SignOutFirst");
    public static string Account_Switch_Register => UiText.Get("Account.Switch.Register");
    public static string Account_Confirmation_Retry => UiText.Get("Account.Confirmation.Retry");
    public static string Account_Switch_Different => UiText.Get("Account.Switch.Different");
    public static string Account_Session_Unverified => UiText.Get("Account.Session.Unverified");
    public static string Account_Required => UiText.Get("Account.Required");
    public static string Account_Session_Changed => UiText.Get("Account.Session.Changed");
    public static string Account_Confirmation_TryAgain => UiText.Get("Account.Confirmation.TryAgain");
    public static string Account_Confirmation_Link => UiText.Get("Account.Confirmation.Link");
    public static string Account_Confirmation_Missing => UiText.Get("Account.Confirmation.Missing");
    public static string Account_SigningOut => UiText.Get("Account.SigningOut");
    public static string Account_SignedOut => UiText.Get("Account.SignedOut");
    public static string Account_SignedOutLocally => UiText.Get("Account.SignedOutLocally");
    public static string Account_Storage_SaveFailed => UiText.Get("Account.Storage.SaveFailed");
    public static string Account_Storage_CheckpointFailed => UiText.Get("Account.Storage.CheckpointFailed");
    /// <summary>
    /// The Account.Error group is a flat list of keys. Mapping a failure to one of them happens
    /// outside this class, so adding a new error means adding both a property here and the text
    /// behind the key.
    /// </summary>
    public static string Account_Error_WrongCredentials => UiText.Get("Account.Error.WrongCredentials");
    public static string Account_Error_UserNameTaken => UiText.Get("Account.Error.UserNameTaken");
    public static string Account_Error_TooManyAttempts => UiText.Get("Account.Error.TooManyAttempts");
    public static string Account_Error_RequestFailed => UiText.Get("Account.Error.RequestFailed");
    public static string Account_Error_Connection => UiText.Get("Account.Error.Connection");
    public static string Account_Error_Expired => UiText.Get("Account.Error.Expired");
    public static string Account_Error_Destination => UiText.Get("Account.Error.Destination");
    public static string Account_Error_SignInFailed => UiText.Get("Account.Error.SignInFailed");
    public static string Account_Error_InvalidCredentials => UiText.Get("Account.Error.InvalidCredentials");
    public static string Account_Error_UserNameUnavailable => UiText.Get("Account.Error.UserNameUnavailable");
    public static string Account_Error_RefreshBusy => UiText.Get("Account.Error.RefreshBusy");
    public static string Account_Error_InvalidDevice => UiText.Get("Account.Error.InvalidDevice");
    public static string Account_Error_PrivacyChanged => UiText.Get("Account.Error.PrivacyChanged");
    public static string Account_Error_DeviceUnavailable => UiText.Get("Account.Error.DeviceUnavailable");
    public static string Account_Error_ProviderUnavailable => UiText.Get("Account.Error.ProviderUnavailable");
    public static string Account_Error_InvalidAttempt => UiText.Get("Account.Error.InvalidAttempt");
    public static string Account_Error_LinkSignInRequired => UiText.Get("Account.Error.LinkSignInRequired");
    public static string Account_Error_SessionChanged => UiText.Get("Account.Error.SessionChanged");
    public static string Account_Error_IdentityInUse => UiText.Get("Account.Error.IdentityInUse");
    public static string Account_Error_InvalidProvider => UiText.Get("Account.Error.InvalidProvider");
    public static string Account_Error_LastSignInMethod => UiText.Get("Account.Error.LastSignInMethod");
    public static string Account_Error_ProviderAlreadyLinked => UiText.Get("Account.Error.ProviderAlreadyLinked");
    public static string Account_Error_NameUnavailable => UiText.Get("Account.Error.NameUnavailable");
    public static string Account_Error_InvalidExchange => UiText.Get("Account.Error.InvalidExchange");
    public static string Account_Error_Reauthenticate => UiText.Get("Account.Error.Reauthenticate");
    /// <summary>
    /// The two Browser keys follow the Account prefix but form their own group.
    /// </summary>
    public static string Account_Browser_Return => UiText.Get("Account.Browser.Return");
    public static string Account_Browser_Invalid => UiText.Get("Account.Browser.Invalid");
    /// <summary>
    /// Onboarding and Developer keys are mixed into this file under their own prefixes. Their keys
    /// still follow the same rule of underscores turned into dots.
    /// </summary>
    public static string Onboarding_Eligibility_Reopen => UiText.Get("Onboarding.Eligibility.Reopen");
    public static string Onboarding_Eligibility_Denied => UiText.Get("Onboarding.Eligibility.Denied");
    public static string Developer_Server_Saved => UiText.Get("Developer.Server.Saved");
    /// <summary>
    /// The security screen texts follow. Common_Refresh and Common_Save in this group read "Common"
    /// keys, not "Security" keys.
    /// </summary>
    public static string Security_Title => UiText.Get("Security.Title");
    public static string Common_Refresh => UiText.Get("Common.Refresh");
    public static string Common_Save => UiText.Get("Common.Save");
    public static string Security_Presence => UiText.Get("Security.Presence");
    public static string Security_PresenceDescription => UiText.Get("Security.PresenceDescription");
    public static string Security_Invites => UiText.Get("Security.Invites");
    public static string Security_Save => UiText.Get("Security.Save");
    public static string Security_Devices => UiText.Get("Security.Devices");
    public static string Security_DevicesDescription => UiText.Get("Security.DevicesDescription");
    public static string Security_NameDevice => UiText.Get("Security.NameDevice");
    public static string Security_DeviceName => UiText.Get("Security.DeviceName");
    public static string Security_DeviceNameDescription => UiText.Get("Security.DeviceNameDescription");
    public static string Security_EndTitle => UiText.Get("Security.EndTitle");
    public static string Security_End => UiText.Get("Security.End");
    public static string Security_Checking => UiText.Get("Security.Checking");
    public static string Security_LoadAccountFailed => UiText.Get("Security.LoadAccountFailed");
    public static string Security_SignInRequired => UiText.Get("Security.SignInRequired");
    public static string Security_Saved => UiText.Get("Security.Saved");
    public static string Security_LoadFailed => UiText.Get("Security.LoadFailed");
    public static string Security_Missing => UiText.Get("Security.Missing");
    public static string Security_Changed => UiText.Get("Security.Changed");
    public static string Security_Unavailable => UiText.Get("Security.Unavailable");
    public static string Security_Unconfirmed => UiText.Get("Security.Unconfirmed");
    /// <summary>
    /// Privacy texts are plain lookups. Privacy_RequestNumber, further down, is the only privacy
    /// member that takes a value.
    /// </summary>
    public static string Privacy_Contact => UiText.Get("Privacy.Contact");
    public static string Privacy_Title => UiText.Get("Privacy.Title");
    public static string Privacy_WebRequest => UiText.Get("Privacy.WebRequest");
    public static string Privacy_Description => UiText.Get("Privacy.Description");
    public static string Privacy_ContactSpeech => UiText.Get("Privacy.ContactSpeech");
    public static string Privacy_Request => UiText.Get("Privacy.Request");
    public static string Privacy_SignInRequired => UiText.Get("Privacy.SignInRequired");
    public static string Privacy_InvalidEmail => UiText.Get("Privacy.InvalidEmail");
    public static string Privacy_ConfirmTitle => UiText.Get("Privacy.ConfirmTitle");
    public static string Privacy_ConfirmDescription => UiText.Get("Privacy.ConfirmDescription");
    public static string Privacy_Send => UiText.Get("Privacy.Send");
    public static string Privacy_RequestBody => UiText.Get("Privacy.RequestBody");
    public static string Privacy_Submitted => UiText.Get("Privacy.Submitted");
    public static string Privacy_Unconfirmed => UiText.Get("Privacy.Unconfirmed");
    /// <summary>
    /// The About texts are read one key at a time. About_Version and About_ShareMessage further
    /// down take values.
    /// </summary>
    public static string About_Introduction => UiText.Get("About.Introduction");
    public static string About_Team => UiText.Get("About.Team");
    public static string About_TeamIntroduction => UiText.Get("About.TeamIntroduction");
    public static string About_Thanks => UiText.Get("About.Thanks");
    public static string About_Tagline => UiText.Get("About.Tagline");
    public static string About_CopyVersion => UiText.Get("About.CopyVersion");
    public static string About_Copied => UiText.Get("About.Copied");
    public static string About_Contact => UiText.Get("About.Contact");
    /// <summary>
    /// The contact labels come next. Contact_Outside below is the only contact member with a
    /// parameter.
    /// </summary>
    public static string Contact_Intro => UiText.Get("Contact.Intro");
    public static string Contact_Messages => UiText.Get("Contact.Messages");
    public static string Contact_Telegram => UiText.Get("Contact.Telegram");
    public static string Contact_YouTube => UiText.Get("Contact.YouTube");
    public static string Contact_Website => UiText.Get("Contact.Website");
    /// <summary>
    /// Passes the place name under "place" with no check for empty or null input.
    /// </summary>
    public static string Contact_Outside(string place) => UiText.Format("Contact.Outside", ("place", place));
    public static string Contact_OpenFailed => UiText.Get("Contact.OpenFailed");
    public static string About_Licenses => UiText.Get("About.Licenses");
    public static string About_Share => UiText.Get("About.Share");
    public static string About_Store => UiText.Get("About.Store");
    public static string About_Credits => UiText.Get("About.Credits");
    public static string About_LoadingLicenses => UiText.Get("About.LoadingLicenses");
    public static string About_LicensesFailed => UiText.Get("About.LicensesFailed");
    /// <summary>
    /// Security_EndNamed and Security_EndNamedSpeech both pass "name" but read different keys. The
    /// two can therefore word the same device name differently.
    /// </summary>
    public static string Security_EndNamed(string name) => UiText.Format("Security.EndNamed", ("name", name));
    /// <summary>
    /// Passes the device name under "name" as given. This member does not decide which device is
    /// the current one.
    /// </summary>
    public static string Security_CurrentDevice(string name) => UiText.Format("Security.CurrentDevice", ("name", name));
    /// <summary>
    /// Both times are handed over as DateTimeOffset values, not strings. This method does no
    /// conversion to local time and no date formatting, and that step belongs to UiText.Format. The
    /// order of the tuples is "signedIn" first, then "refreshed".
    /// </summary>
    public static string Security_SessionDates(DateTimeOffset signedIn, DateTimeOffset refreshed) => UiText.Format("Security.SessionDates", ("signedIn", signedIn), ("refreshed", refreshed));
    /// <summary>
    /// This is the spoken counterpart of Security_EndNamed, with the same single "name" value.
    /// </summary>
    public static string Security_EndNamedSpeech(string name) => UiText.Format("Security.EndNamedSpeech", ("name", name));
    /// <summary>
    /// The request identifier is a string and is passed as is under "request".
    /// </summary>
    public static string Privacy_RequestNumber(string request) => UiText.Format("Privacy.RequestNumber", ("request", request));
    /// <summary>
    /// Version and build are separate strings. For example, Version("2.1", "340") sends ("version",
    /// "2.1") and ("build", "340"), and nothing here joins them.
    /// </summary>
    public static string About_Version(string version, string build) => UiText.Format("About.Version", ("version", version), ("build", build));
    /// <summary>
    /// The link is passed as text under "link". This method does not check or encode it.
    /// </summary>
    public static string About_ShareMessage(string link) => UiText.Format("About.ShareMessage", ("link", link));
    /// <summary>
    /// The Mille card names are one key per card. Mille_Card_Unknown is an ordinary key, and
    /// nothing here picks it for unknown input.
    /// </summary>
    public static string Mille_Card_Distance25 => UiText.Get("Mille.Card.Distance25");
    public static string Mille_Card_Distance50 => UiText.Get("Mille.Card.Distance50");
    public static string Mille_Card_Distance75 => UiText.Get("Mille.Card.Distance75");
    public static string Mille_Card_Distance100 => UiText.Get("Mille.Card.Distance100");
    public static string Mille_Card_Distance200 => UiText.Get("Mille.Card.Distance200");
    public static string Mille_Card_Stop => UiText.Get("Mille.Card.Stop");
    public static string Mille_Card_SpeedLimit => UiText.Get("Mille.Card.SpeedLimit");
    public static string Mille_Card_OutOfFuel => UiText.Get("Mille.Card.OutOfFuel");
    public static string Mille_Card_FlatTire => UiText.Get("Mille.Card.FlatTire");
    public static string Mille_Card_Accident => UiText.Get("Mille.Card.Accident");
    public static string Mille_Card_Roll => UiText.Get("Mille.Card.Roll");
    public static string Mille_Card_EndOfLimit => UiText.Get("Mille.Card.EndOfLimit");
    public static string Mille_Card_Fuel => UiText.Get("Mille.Card.Fuel");
    public static string Mille_Card_SpareTire => UiText.Get("Mille.Card.SpareTire");
    public static string Mille_Card_Repairs => UiText.Get("Mille.Card.Repairs");
    public static string Mille_Card_RightOfWay => UiText.Get("Mille.Card.RightOfWay");
    public static string Mille_Card_ExtraTank => UiText.Get("Mille.Card.ExtraTank");
    public static string Mille_Card_PunctureProof => UiText.Get("Mille.Card.PunctureProof");
    public static string Mille_Card_DrivingAce => UiText.Get("Mille.Card.DrivingAce");
    public static string Mille_Card_Unknown => UiText.Get("Mille.Card.Unknown");
    /// <summary>
    /// These three state keys are separate lookups. Nothing in this class chooses among them.
    /// </summary>
    public static string Mille_State_Withdrawn => UiText.Get("Mille.State.Withdrawn");
    public static string Mille_State_NotStarted => UiText.Get("Mille.State.NotStarted");
    public static string Mille_State_SpeedLimited => UiText.Get("Mille.State.SpeedLimited");
    /// <summary>
    /// Mille_Unit stands alone and takes no value. Any number shown next to it is supplied by the
    /// caller.
    /// </summary>
    public static string Mille_Unit => UiText.Get("Mille.Unit");
    /// <summary>
    /// These are the connection-status keys. Each is fetched fresh on every read, like every other
    /// property here.
    /// </summary>
    public static string Mille_Connection_Changed => UiText.Get("Mille.Connection.Changed");
    public static string Mille_Connection_Local => UiText.Get("Mille.Connection.Local");
    public static string Mille_Connection_Confirming => UiText.Get("Mille.Connection.Confirming");
    public static string Mille_Connection_Connected => UiText.Get("Mille.Connection.Connected");
    public static string Mille_Connection_Disconnected => UiText.Get("Mille.Connection.Disconnected");
    /// <summary>
    /// The status texts come next. Mille_Status_Won takes no winner name, so any name has to come
    /// from the text behind the key or from the caller.
    /// </summary>
    public static string Mille_Status_Unavailable => UiText.Get("Mille.Status.Unavailable");
    public static string Mille_Status_Waiting => UiText.Get("Mille.Status.Waiting");
    public static string Mille_Status_Cancelled => UiText.Get("Mille.Status.Cancelled");
    public static string Mille_Status_Draw => UiText.Get("Mille.Status.Draw");
    public static string Mille_Status_Won => UiText.Get("Mille.Status.Won");
    public static string Mille_Status_Drawing => UiText.Get("Mille.Status.Drawing");
    public static string Mille_Status_YourTurn => UiText.Get("Mille.Status.YourTurn");
    /// <summary>
    /// The move-error keys close the file. Like the rest, each is a plain lookup, and the rule that
    /// decides which error applies lives outside this class.
    /// </summary>
    public static string Mille_Error_Inactive => UiText.Get("Mille.Error.Inactive");
    public static string Mille_Error_Spectating => UiText.Get("Mille.Error.Spectating");
    public static string Mille_Error_Pending => UiText.Get("Mille.Error.Pending");
    public static string Mille_Error_Paused => UiText.Get("Mille.Error.Paused");
    public static string Mille_Error_NotYourTurn => UiText.Get("Mille.Error.NotYourTurn");
    public static string Mille_Error_CardNotInHand => UiText.Get("Mille.Error.CardNotInHand");
    public static string Mille_Error_WaitResponse => UiText.Get("Mille.Error.WaitResponse");
}
