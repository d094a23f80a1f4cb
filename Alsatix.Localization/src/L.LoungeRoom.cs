/*
 * Exposes lounge-related catalogue texts as static members of the partial class L, so calling code
 * names a member instead of typing a key string. Texts with no variable parts are get-only
 * properties that pass a fixed key to UiText.Get. Texts with variable parts are methods that pass
 * the key and named (name, value) pairs to UiText.Format, except the inactivity count, which goes
 * through UiText.Plural. This part of the class holds no fields, so no shared state or call order
 * is involved beyond whatever UiText keeps. Each key is the member name with its first underscore
 * turned into a dot, and members are grouped by prefixes such as LoungeRoom, LoungeVoice and
 * LoungeLifecycle.
 */
namespace Alsatix.Localization;

/// <summary>
/// Identifies every catalogue message without requiring callers to spell catalogue keys.
/// </summary>
public static partial class L
{
    /// <summary>
    /// The getter has no backing field, so each read makes a fresh UiText.Get call. For example,
    /// reading L.LoungeRoom_Welcome twice calls UiText.Get("LoungeRoom.Welcome") twice, and the
    /// returned text is whatever UiText gives back at that moment. The key is a literal string, so
    /// renaming the property leaves the key unchanged. Changing the literal changes which catalogue
    /// entry is looked up, even though every caller still compiles.
    /// </summary>
    public static string LoungeRoom_Welcome { get { return UiText.Get("LoungeRoom.Welcome"); } }
    public static string LoungeRoom_Joined { get { return UiText.Get("LoungeRoom.Joined"); } }
    public static string LoungeRoom_FreeMembership { get { return UiText.Get("LoungeRoom.FreeMembership"); } }
    public static string LoungeRoom_YourMembership { get { return UiText.Get("LoungeRoom.YourMembership"); } }
    public static string LoungeRoom_JoinFree { get { return UiText.Get("LoungeRoom.JoinFree"); } }
    public static string LoungeRoom_OwnerReturned { get { return UiText.Get("LoungeRoom.OwnerReturned"); } }
    public static string LoungeRoom_OwnerOffline { get { return UiText.Get("LoungeRoom.OwnerOffline"); } }
    /// <summary>
    /// The key mirrors the property name exactly ("LoungeRoom.MemberFallback"). Any change of
    /// wording belongs in the catalogue entry, not in this string.
    /// </summary>
    public static string LoungeRoom_MemberFallback { get { return UiText.Get("LoungeRoom.MemberFallback"); } }
    public static string LoungeRoom_SeatLocked { get { return UiText.Get("LoungeRoom.SeatLocked"); } }
    public static string LoungeRoom_SitNotice { get { return UiText.Get("LoungeRoom.SitNotice"); } }
    public static string LoungeRoom_RequestNotice { get { return UiText.Get("LoungeRoom.RequestNotice"); } }
    public static string LoungeRoom_ClearSeats { get { return UiText.Get("LoungeRoom.ClearSeats"); } }
    public static string LoungeRoom_ClearAll { get { return UiText.Get("LoungeRoom.ClearAll"); } }
    public static string LoungeRoom_SeatsCleared { get { return UiText.Get("LoungeRoom.SeatsCleared"); } }
    public static string LoungeRoom_BrowsePeople { get { return UiText.Get("LoungeRoom.BrowsePeople"); } }
    public static string LoungeRoom_NoGiftsYet { get { return UiText.Get("LoungeRoom.NoGiftsYet"); } }
    public static string LoungeRoom_Supporters { get { return UiText.Get("LoungeRoom.Supporters"); } }
    public static string LoungeRoom_InviteForGifts { get { return UiText.Get("LoungeRoom.InviteForGifts"); } }
    public static string LoungeRoom_Gifts { get { return UiText.Get("LoungeRoom.Gifts"); } }
    public static string LoungeRoom_Recipient { get { return UiText.Get("LoungeRoom.Recipient"); } }
    /// <summary>
    /// The Recipient and RecipientSpeech texts use two separate keys and are read independently, so
    /// each has its own catalogue entry. The same pairing appears for Quantity, GiftSource and
    /// several search texts further down.
    /// </summary>
    public static string LoungeRoom_RecipientSpeech { get { return UiText.Get("LoungeRoom.RecipientSpeech"); } }
    public static string LoungeRoom_Quantity { get { return UiText.Get("LoungeRoom.Quantity"); } }
    public static string LoungeRoom_QuantitySpeech { get { return UiText.Get("LoungeRoom.QuantitySpeech"); } }
    public static string LoungeRoom_GiftSource { get { return UiText.Get("LoungeRoom.GiftSource"); } }
    public static string LoungeRoom_BuyAndSend { get { return UiText.Get("LoungeRoom.BuyAndSend"); } }
    public static string LoungeRoom_FromBag { get { return UiText.Get("LoungeRoom.FromBag"); } }
    public static string LoungeRoom_SourceSpeech { get { return UiText.Get("LoungeRoom.SourceSpeech"); } }
    public static string LoungeRoom_GiftCategory { get { return UiText.Get("LoungeRoom.GiftCategory"); } }
    /// <summary>
    /// The category texts All, Classic, Club and Rocket are separate properties. This class holds
    /// no list or enum that ties them together, so adding a category means adding both a property
    /// here and a catalogue entry.
    /// </summary>
    public static string LoungeRoom_All { get { return UiText.Get("LoungeRoom.All"); } }
    public static string LoungeRoom_Classic { get { return UiText.Get("LoungeRoom.Classic"); } }
    public static string LoungeRoom_Club { get { return UiText.Get("LoungeRoom.Club"); } }
    public static string LoungeRoom_Rocket { get { return UiText.Get("LoungeRoom.Rocket"); } }
    /// <summary>
    /// This is the key "LoungeRoom.Empty". LoungePeople_Empty further down uses
    /// "LoungePeople.Empty". The shared suffix does not make them share text, because the prefix is
    /// part of the key.
    /// </summary>
    public static string LoungeRoom_Empty { get { return UiText.Get("LoungeRoom.Empty"); } }
    public static string LoungeRoom_RocketReward { get { return UiText.Get("LoungeRoom.RocketReward"); } }
    public static string LoungeRoom_Reactions { get { return UiText.Get("LoungeRoom.Reactions"); } }
    public static string LoungeRoom_CopyId { get { return UiText.Get("LoungeRoom.CopyId"); } }
    public static string LoungeRoom_IdCopied { get { return UiText.Get("LoungeRoom.IdCopied"); } }
    public static string LoungeRoom_RequestMic { get { return UiText.Get("LoungeRoom.RequestMic"); } }
    public static string LoungeRoom_ChooseSeat { get { return UiText.Get("LoungeRoom.ChooseSeat"); } }
    public static string LoungeRoom_NoSeat { get { return UiText.Get("LoungeRoom.NoSeat"); } }
    public static string LoungeRoom_Games { get { return UiText.Get("LoungeRoom.Games"); } }
    public static string LoungeRoom_Activities { get { return UiText.Get("LoungeRoom.Activities"); } }
    public static string LoungeRoom_Music { get { return UiText.Get("LoungeRoom.Music"); } }
    public static string LoungeRoom_ClubTasks { get { return UiText.Get("LoungeRoom.ClubTasks"); } }
    public static string LoungeRoom_Upgrades { get { return UiText.Get("LoungeRoom.Upgrades"); } }
    public static string LoungeRoom_RocketChest { get { return UiText.Get("LoungeRoom.RocketChest"); } }
    public static string LoungeRoom_GiftBag { get { return UiText.Get("LoungeRoom.GiftBag"); } }
    public static string LoungeRoom_AudioSettings { get { return UiText.Get("LoungeRoom.AudioSettings"); } }
    public static string LoungeRoom_Store { get { return UiText.Get("LoungeRoom.Store"); } }
    public static string LoungeRoom_Settings { get { return UiText.Get("LoungeRoom.Settings"); } }
    public static string LoungeRoom_Picture { get { return UiText.Get("LoungeRoom.Picture"); } }
    public static string LoungeRoom_BrowseMemberships { get { return UiText.Get("LoungeRoom.BrowseMemberships"); } }
    public static string LoungeRoom_BrowseBanned { get { return UiText.Get("LoungeRoom.BrowseBanned"); } }
    public static string LoungeRoom_Banned { get { return UiText.Get("LoungeRoom.Banned"); } }
    public static string LoungeRoom_NoBans { get { return UiText.Get("LoungeRoom.NoBans"); } }
    /// <summary>
    /// This "LoungeRoom.Pause" key is distinct from "LoungeLifecycle.Pause" returned by
    /// LoungeLifecycle_Pause. The two can hold different wording.
    /// </summary>
    public static string LoungeRoom_Pause { get { return UiText.Get("LoungeRoom.Pause"); } }
    public static string LoungeRoom_AudioFailed { get { return UiText.Get("LoungeRoom.AudioFailed"); } }
    public static string LoungeRoom_MicBusy { get { return UiText.Get("LoungeRoom.MicBusy"); } }
    /// <summary>
    /// This "LoungeRoom.Connecting" key is separate from "LoungeVoice.Connecting" used by
    /// LoungeVoice_Connecting.
    /// </summary>
    public static string LoungeRoom_Connecting { get { return UiText.Get("LoungeRoom.Connecting"); } }
    public static string LoungeRoom_MuteLounge { get { return UiText.Get("LoungeRoom.MuteLounge"); } }
    public static string LoungeRoom_UnmuteLounge { get { return UiText.Get("LoungeRoom.UnmuteLounge"); } }
    public static string LoungeRoom_MicOnAction { get { return UiText.Get("LoungeRoom.MicOnAction"); } }
    public static string LoungeRoom_MicOffAction { get { return UiText.Get("LoungeRoom.MicOffAction"); } }
    public static string LoungeRoom_KeepAndPlay { get { return UiText.Get("LoungeRoom.KeepAndPlay"); } }
    public static string LoungeRoom_Unconfirmed { get { return UiText.Get("LoungeRoom.Unconfirmed"); } }
    public static string LoungeRoom_UnconfirmedExit { get { return UiText.Get("LoungeRoom.UnconfirmedExit"); } }
    public static string LoungeRoom_Exit { get { return UiText.Get("LoungeRoom.Exit"); } }
    public static string LoungeRoom_Stay { get { return UiText.Get("LoungeRoom.Stay"); } }
    public static string LoungeRoom_RestoreFailed { get { return UiText.Get("LoungeRoom.RestoreFailed"); } }

    /// <summary>
    /// The reaction texts use the LoungeReaction prefix, so their keys begin "LoungeReaction.".
    /// LoungeReaction_Unknown at the end of the group is an ordinary key lookup like the others,
    /// with no selection logic in this class.
    /// </summary>
    public static string LoungeReaction_Smile { get { return UiText.Get("LoungeReaction.Smile"); } }
    public static string LoungeReaction_Laugh { get { return UiText.Get("LoungeReaction.Laugh"); } }
    public static string LoungeReaction_Heart { get { return UiText.Get("LoungeReaction.Heart"); } }
    public static string LoungeReaction_Clap { get { return UiText.Get("LoungeReaction.Clap"); } }
    public static string LoungeReaction_Wow { get { return UiText.Get("LoungeReaction.Wow"); } }
    public static string LoungeReaction_Hello { get { return UiText.Get("LoungeReaction.Hello"); } }
    public static string LoungeReaction_Thanks { get { return UiText.Get("LoungeReaction.Thanks"); } }
    public static string LoungeReaction_GoodLuck { get { return UiText.Get("LoungeReaction.GoodLuck"); } }
    public static string LoungeReaction_Cheer { get { return UiText.Get("LoungeReaction.Cheer"); } }
    public static string LoungeReaction_Trophy { get { return UiText.Get("LoungeReaction.Trophy"); } }
    public static string LoungeReaction_Coffee { get { return UiText.Get("LoungeReaction.Coffee"); } }
    public static string LoungeReaction_Flower { get { return UiText.Get("LoungeReaction.Flower"); } }
    public static string LoungeReaction_Unknown { get { return UiText.Get("LoungeReaction.Unknown"); } }

    /// <summary>
    /// The LoungeAction group mixes fixed properties with methods that take a name. Only the
    /// methods pass values to the catalogue text.
    /// </summary>
    public static string LoungeAction_PlayerChanged { get { return UiText.Get("LoungeAction.PlayerChanged"); } }
    public static string LoungeAction_MessageChanged { get { return UiText.Get("LoungeAction.MessageChanged"); } }
    public static string LoungeAction_SeatChanged { get { return UiText.Get("LoungeAction.SeatChanged"); } }
    public static string LoungeAction_ChooseAgain { get { return UiText.Get("LoungeAction.ChooseAgain"); } }
    public static string LoungeAction_BanTitle { get { return UiText.Get("LoungeAction.BanTitle"); } }
    public static string LoungeAction_Ban { get { return UiText.Get("LoungeAction.Ban"); } }
    public static string LoungeAction_HistoryLoading { get { return UiText.Get("LoungeAction.HistoryLoading"); } }
    public static string LoungeAction_Profile { get { return UiText.Get("LoungeAction.Profile"); } }
    public static string LoungeAction_Management { get { return UiText.Get("LoungeAction.Management"); } }
    /// <summary>
    /// The tuple label "name" is a literal, so renaming the parameter does not change what
    /// UiText.Format receives. For example, LoungeAction_LocalMute("Sam") becomes
    /// UiText.Format("LoungeAction.LocalMute", ("name", "Sam")). No check is made here, so a null
    /// or empty name is passed on to UiText.Format as given.
    /// </summary>
    public static string LoungeAction_LocalMute(string name)
    {
        return UiText.Format("LoungeAction.LocalMute", ("name", name));
    }
    public static string LoungeAction_LocalUnmute(string name)
    {
        return UiText.Format("LoungeAction.LocalUnmute", ("name", name));
    }
    public static string LoungeAction_Removed(string name)
    {
        return UiText.Format("LoungeAction.Removed", ("name", name));
    }
    public static string LoungeAction_VoiceRestored(string name)
    {
        return UiText.Format("LoungeAction.VoiceRestored", ("name", name));
    }
    public static string LoungeAction_VoiceMuted(string name)
    {
        return UiText.Format("LoungeAction.VoiceMuted", ("name", name));
    }
    public static string LoungeAction_TextRestored(string name)
    {
        return UiText.Format("LoungeAction.TextRestored", ("name", name));
    }
    public static string LoungeAction_TextMuted(string name)
    {
        return UiText.Format("LoungeAction.TextMuted", ("name", name));
    }
    /// <summary>
    /// BanConfirm and Banned take the same single "name" pair but use different keys. Swapping the
    /// literals would swap the texts shown for the two calls without any compile error.
    /// </summary>
    public static string LoungeAction_BanConfirm(string name)
    {
        return UiText.Format("LoungeAction.BanConfirm", ("name", name));
    }
    public static string LoungeAction_Banned(string name)
    {
        return UiText.Format("LoungeAction.Banned", ("name", name));
    }
    /// <summary>
    /// The five pairs are built in the order game, played, wins, losses and withdrawals, each
    /// labelled with a fixed string. The counts are passed unchanged, with no check that they are
    /// non-negative or that they add up to played. For example, ("Chess", 10, 6, 3, 1) yields pairs
    /// game=Chess, played=10, wins=6, losses=3 and withdrawals=1.
    /// </summary>
    public static string LoungeAction_GameStats(string game, int played, int wins, int losses, int withdrawals)
    {
        return UiText.Format(
            "LoungeAction.GameStats",
            ("game", game),
            ("played", played),
            ("wins", wins),
            ("losses", losses),
            ("withdrawals", withdrawals));
    }

    /// <summary>
    /// The LoungeVoice texts are all plain lookups up to LoungeVoice_Report. Texts that describe
    /// the same topic, such as the Excellent, Good, Poor, Lost and Unknown quality words, are
    /// separate keys with no mapping from a quality value in this class.
    /// </summary>
    public static string LoungeVoice_SignIn { get { return UiText.Get("LoungeVoice.SignIn"); } }
    public static string LoungeVoice_Connecting { get { return UiText.Get("LoungeVoice.Connecting"); } }
    public static string LoungeVoice_Connected { get { return UiText.Get("LoungeVoice.Connected"); } }
    public static string LoungeVoice_Timeout { get { return UiText.Get("LoungeVoice.Timeout"); } }
    public static string LoungeVoice_Unavailable { get { return UiText.Get("LoungeVoice.Unavailable"); } }
    public static string LoungeVoice_SessionEnded { get { return UiText.Get("LoungeVoice.SessionEnded"); } }
    public static string LoungeVoice_Failed { get { return UiText.Get("LoungeVoice.Failed"); } }
    public static string LoungeVoice_InterruptedMic { get { return UiText.Get("LoungeVoice.InterruptedMic"); } }
    public static string LoungeVoice_Permission { get { return UiText.Get("LoungeVoice.Permission"); } }
    public static string LoungeVoice_MicFailed { get { return UiText.Get("LoungeVoice.MicFailed"); } }
    public static string LoungeVoice_DiagnosticsOffline { get { return UiText.Get("LoungeVoice.DiagnosticsOffline"); } }
    public static string LoungeVoice_DiagnosticsFailed { get { return UiText.Get("LoungeVoice.DiagnosticsFailed"); } }
    public static string LoungeVoice_Interrupted { get { return UiText.Get("LoungeVoice.Interrupted"); } }
    public static string LoungeVoice_Resumed { get { return UiText.Get("LoungeVoice.Resumed"); } }
    public static string LoungeVoice_Off { get { return UiText.Get("LoungeVoice.Off"); } }
    public static string LoungeVoice_Excellent { get { return UiText.Get("LoungeVoice.Excellent"); } }
    public static string LoungeVoice_Good { get { return UiText.Get("LoungeVoice.Good"); } }
    public static string LoungeVoice_Poor { get { return UiText.Get("LoungeVoice.Poor"); } }
    public static string LoungeVoice_Lost { get { return UiText.Get("LoungeVoice.Lost"); } }
    public static string LoungeVoice_Unknown { get { return UiText.Get("LoungeVoice.Unknown"); } }
    /// <summary>
    /// The NoiseEnabled, NoiseDisabled and NoiseUnknown texts are three independent lookups. This
    /// class does not pick among them.
    /// </summary>
    public static string LoungeVoice_NoiseEnabled { get { return UiText.Get("LoungeVoice.NoiseEnabled"); } }
    public static string LoungeVoice_NoiseDisabled { get { return UiText.Get("LoungeVoice.NoiseDisabled"); } }
    public static string LoungeVoice_NoiseUnknown { get { return UiText.Get("LoungeVoice.NoiseUnknown"); } }
    public static string LoungeVoice_MicOn { get { return UiText.Get("LoungeVoice.MicOn"); } }
    public static string LoungeVoice_MicOff { get { return UiText.Get("LoungeVoice.MicOff"); } }
    public static string LoungeVoice_Restoring { get { return UiText.Get("LoungeVoice.Restoring"); } }
    public static string LoungeVoice_OperationFailed { get { return UiText.Get("LoungeVoice.OperationFailed"); } }
    /// <summary>
    /// Quality and noise arrive as finished strings and peers as an int, so any lookup or choice
    /// for those words happens before this call. For example, ("Good", 4, "On") yields
    /// UiText.Format("LoungeVoice.Report", ("quality", "Good"), ("peers", 4), ("noise", "On")).
    /// </summary>
    public static string LoungeVoice_Report(string quality, int peers, string noise)
    {
        return UiText.Format("LoungeVoice.Report", ("quality", quality), ("peers", peers), ("noise", noise));
    }
    /// <summary>
    /// The double is handed over unformatted. Rounding and decimal separator are left to
    /// UiText.Format and the catalogue text, so 12.345 reaches it as 12.345.
    /// </summary>
    public static string LoungeVoice_Jitter(double value)
    {
        return UiText.Format("LoungeVoice.Jitter", ("value", value));
    }
    /// <summary>
    /// The packet count is a long and is passed as is, so values above the int range reach
    /// UiText.Format without truncation.
    /// </summary>
    public static string LoungeVoice_LostPackets(long count)
    {
        return UiText.Format("LoungeVoice.LostPackets", ("count", count));
    }
    /// <summary>
    /// This member sits among the voice members but still reads the "LoungeRoom.Send" key. Position
    /// in the file has no effect on the lookup.
    /// </summary>
    public static string LoungeRoom_Send { get { return UiText.Get("LoungeRoom.Send"); } }

    /// <summary>
    /// The LoungeLifecycle group holds fixed labels plus methods that fill in a name, a number and
    /// a fee.
    /// </summary>
    public static string LoungeLifecycle_PauseConfirm { get { return UiText.Get("LoungeLifecycle.PauseConfirm"); } }
    public static string LoungeLifecycle_Pause { get { return UiText.Get("LoungeLifecycle.Pause"); } }
    /// <summary>
    /// The number is a long and the fee a preformatted string, so only the number stays numeric
    /// when it reaches UiText.Format. Currency formatting of the fee is done by the caller.
    /// </summary>
    public static string LoungeLifecycle_DeleteConfirm(string name, long number, string fee)
    {
        return UiText.Format("LoungeLifecycle.DeleteConfirm", ("name", name), ("number", number), ("fee", fee));
    }
    /// <summary>
    /// Only the number pair is passed. For example, EnterNumber(1042) gives
    /// UiText.Format("LoungeLifecycle.EnterNumber", ("number", 1042L)).
    /// </summary>
    public static string LoungeLifecycle_EnterNumber(long number)
    {
        return UiText.Format("LoungeLifecycle.EnterNumber", ("number", number));
    }
    /// <summary>
    /// DeleteFinal takes the same three pairs as DeleteConfirm but reads a different key. The two
    /// texts can word the same values differently.
    /// </summary>
    public static string LoungeLifecycle_DeleteFinal(string name, long number, string fee)
    {
        return UiText.Format("LoungeLifecycle.DeleteFinal", ("name", name), ("number", number), ("fee", fee));
    }
    public static string LoungeLifecycle_Delete { get { return UiText.Get("LoungeLifecycle.Delete"); } }
    public static string LoungeLifecycle_ContinueDelete { get { return UiText.Get("LoungeLifecycle.ContinueDelete"); } }
    public static string LoungeLifecycle_ConfirmNumber { get { return UiText.Get("LoungeLifecycle.ConfirmNumber"); } }
    public static string LoungeLifecycle_Continue { get { return UiText.Get("LoungeLifecycle.Continue"); } }
    public static string LoungeLifecycle_NumberMismatch { get { return UiText.Get("LoungeLifecycle.NumberMismatch"); } }
    public static string LoungeLifecycle_NotDeleted { get { return UiText.Get("LoungeLifecycle.NotDeleted"); } }
    public static string LoungeLifecycle_FinalConfirmation { get { return UiText.Get("LoungeLifecycle.FinalConfirmation"); } }
    public static string LoungeLifecycle_ConfirmDelete { get { return UiText.Get("LoungeLifecycle.ConfirmDelete"); } }
    public static string LoungeLifecycle_Keep { get { return UiText.Get("LoungeLifecycle.Keep"); } }
    /// <summary>
    /// A single "fee" pair is passed, as in RestorePrice and RequestConfirm below. Each of these
    /// uses its own key.
    /// </summary>
    public static string LoungeLifecycle_DeletedFee(string fee)
    {
        return UiText.Format("LoungeLifecycle.DeletedFee", ("fee", fee));
    }
    /// <summary>
    /// The DateTimeOffset, including its offset, is passed without conversion or formatting. How
    /// the date appears depends entirely on UiText.Format and the catalogue entry.
    /// </summary>
    public static string LoungeLifecycle_Deadline(System.DateTimeOffset date)
    {
        return UiText.Format("LoungeLifecycle.Deadline", ("date", date));
    }
    /// <summary>
    /// The reason string is inserted as received. No trimming or empty check is made in this
    /// method.
    /// </summary>
    public static string LoungeLifecycle_SupportReply(string reason)
    {
        return UiText.Format("LoungeLifecycle.SupportReply", ("reason", reason));
    }
    public static string LoungeLifecycle_RestorePrice(string fee)
    {
        return UiText.Format("LoungeLifecycle.RestorePrice", ("fee", fee));
    }
    public static string LoungeLifecycle_RequestConfirm(string fee)
    {
        return UiText.Format("LoungeLifecycle.RequestConfirm", ("fee", fee));
    }
    /// <summary>
    /// Two pairs, name and fee, are passed in that order under the key
    /// "LoungeLifecycle.RestoreConfirm".
    /// </summary>
    public static string LoungeLifecycle_RestoreConfirm(string name, string fee)
    {
        return UiText.Format("LoungeLifecycle.RestoreConfirm", ("name", name), ("fee", fee));
    }
    /// <summary>
    /// Each state label is a plain lookup. The class has no method that turns a state value into
    /// one of these texts, so the caller chooses which property to read.
    /// </summary>
    public static string LoungeLifecycle_PausedState { get { return UiText.Get("LoungeLifecycle.PausedState"); } }
    public static string LoungeLifecycle_AdminState { get { return UiText.Get("LoungeLifecycle.AdminState"); } }
    public static string LoungeLifecycle_LegacyState { get { return UiText.Get("LoungeLifecycle.LegacyState"); } }
    public static string LoungeLifecycle_PendingState { get { return UiText.Get("LoungeLifecycle.PendingState"); } }
    public static string LoungeLifecycle_ApprovedState { get { return UiText.Get("LoungeLifecycle.ApprovedState"); } }
    public static string LoungeLifecycle_RejectedState { get { return UiText.Get("LoungeLifecycle.RejectedState"); } }
    public static string LoungeLifecycle_Reopen { get { return UiText.Get("LoungeLifecycle.Reopen"); } }
    public static string LoungeLifecycle_RequestRestore { get { return UiText.Get("LoungeLifecycle.RequestRestore"); } }
    public static string LoungeLifecycle_ReopenConfirm { get { return UiText.Get("LoungeLifecycle.ReopenConfirm"); } }
    public static string LoungeLifecycle_YourLounge { get { return UiText.Get("LoungeLifecycle.YourLounge"); } }
    public static string LoungeLifecycle_Confirm { get { return UiText.Get("LoungeLifecycle.Confirm"); } }
    /// <summary>
    /// This voice text is placed among the lifecycle members, yet its key is
    /// "LoungeVoice.DeviceFailed", following its name prefix.
    /// </summary>
    public static string LoungeVoice_DeviceFailed { get { return UiText.Get("LoungeVoice.DeviceFailed"); } }

    public static string LoungeMembership_LeaveConfirmation { get { return UiText.Get("LoungeMembership.LeaveConfirmation"); } }
    /// <summary>
    /// The free and paid confirmations use different keys. The paid one adds a "cost" pair passed
    /// as an already-formatted string.
    /// </summary>
    public static string LoungeMembership_FreeConfirmation(string name)
    {
        return UiText.Format("LoungeMembership.FreeConfirmation", ("name", name));
    }
    public static string LoungeMembership_PaidConfirmation(string name, string cost)
    {
        return UiText.Format("LoungeMembership.PaidConfirmation", ("name", name), ("cost", cost));
    }
    /// <summary>
    /// Unlike the other methods with values, this one calls UiText.Plural with the key and a bare
    /// count and no named pairs. For example, LoungeMembership_Inactivity(3) becomes
    /// UiText.Plural("LoungeMembership.Inactivity", 3). Any choice between singular and plural
    /// wording happens inside UiText.Plural.
    /// </summary>
    public static string LoungeMembership_Inactivity(long count)
    {
        return UiText.Plural("LoungeMembership.Inactivity", count);
    }
    /// <summary>
    /// The membership labels below are independent lookups under the LoungeMembership prefix.
    /// </summary>
    public static string LoungeMembership_Title { get { return UiText.Get("LoungeMembership.Title"); } }
    public static string LoungeMembership_Owner { get { return UiText.Get("LoungeMembership.Owner"); } }
    public static string LoungeMembership_LeaveTitle { get { return UiText.Get("LoungeMembership.LeaveTitle"); } }
    public static string LoungeMembership_Leave { get { return UiText.Get("LoungeMembership.Leave"); } }
    public static string LoungeMembership_Join { get { return UiText.Get("LoungeMembership.Join"); } }
    public static string LoungeMembership_PayJoin { get { return UiText.Get("LoungeMembership.PayJoin"); } }
    public static string LoungeMembership_FeeRules { get { return UiText.Get("LoungeMembership.FeeRules"); } }
    public static string LoungeMembership_FeeSpeech { get { return UiText.Get("LoungeMembership.FeeSpeech"); } }
    public static string LoungeMembership_VirtualCurrency { get { return UiText.Get("LoungeMembership.VirtualCurrency"); } }
    public static string LoungeMembership_SaveFee { get { return UiText.Get("LoungeMembership.SaveFee"); } }
    public static string LoungeMembership_InvalidFee { get { return UiText.Get("LoungeMembership.InvalidFee"); } }
    public static string LoungeMembership_FeeTitle { get { return UiText.Get("LoungeMembership.FeeTitle"); } }

    /// <summary>
    /// The seat number is passed exactly as given. No shift between zero-based and one-based
    /// numbering happens here, so any such adjustment must be made by the caller.
    /// </summary>
    public static string LoungePeople_SeatRequested(int seat)
    {
        return UiText.Format("LoungePeople.SeatRequested", ("seat", seat));
    }
    /// <summary>
    /// UnbanConfirmation and RemoveConfirmation each pass one "name" pair under their own keys.
    /// </summary>
    public static string LoungePeople_UnbanConfirmation(string name)
    {
        return UiText.Format("LoungePeople.UnbanConfirmation", ("name", name));
    }
    public static string LoungePeople_RemoveConfirmation(string name)
    {
        return UiText.Format("LoungePeople.RemoveConfirmation", ("name", name));
    }
    /// <summary>
    /// This count goes through UiText.Format as a named "count" pair, not through UiText.Plural as
    /// the inactivity count does. The catalogue entry receives the number itself.
    /// </summary>
    public static string LoungePeople_Loaded(int count)
    {
        return UiText.Format("LoungePeople.Loaded", ("count", count));
    }
    /// <summary>
    /// The people-list labels from Search to CommentDeleted are plain lookups under the
    /// LoungePeople prefix.
    /// </summary>
    public static string LoungePeople_Search { get { return UiText.Get("LoungePeople.Search"); } }
    public static string LoungePeople_SearchSpeech { get { return UiText.Get("LoungePeople.SearchSpeech"); } }
    public static string LoungePeople_More { get { return UiText.Get("LoungePeople.More"); } }
    public static string LoungePeople_Registered { get { return UiText.Get("LoungePeople.Registered"); } }
    public static string LoungePeople_Present { get { return UiText.Get("LoungePeople.Present"); } }
    public static string LoungePeople_Loading { get { return UiText.Get("LoungePeople.Loading"); } }
    public static string LoungePeople_Retry { get { return UiText.Get("LoungePeople.Retry"); } }
    public static string LoungePeople_Unban { get { return UiText.Get("LoungePeople.Unban"); } }
    public static string LoungePeople_RemoveMembership { get { return UiText.Get("LoungePeople.RemoveMembership"); } }
    public static string LoungePeople_Remove { get { return UiText.Get("LoungePeople.Remove"); } }
    public static string LoungePeople_Empty { get { return UiText.Get("LoungePeople.Empty"); } }
    public static string LoungePeople_CommentDeleted { get { return UiText.Get("LoungePeople.CommentDeleted"); } }

    /// <summary>
    /// Heading and Person both take a "name" pair but read different keys, so one name can appear
    /// in two different sentences.
    /// </summary>
    public static string LoungeInvitation_Heading(string name)
    {
        return UiText.Format("LoungeInvitation.Heading", ("name", name));
    }
    public static string LoungeInvitation_Person(string name)
    {
        return UiText.Format("LoungeInvitation.Person", ("name", name));
    }
    /// <summary>
    /// SendCount and SentCount take the same int "count" pair and differ only in key. A mix-up
    /// between them would compile silently.
    /// </summary>
    public static string LoungeInvitation_SendCount(int count)
    {
        return UiText.Format("LoungeInvitation.SendCount", ("count", count));
    }
    public static string LoungeInvitation_SentCount(int count)
    {
        return UiText.Format("LoungeInvitation.SentCount", ("count", count));
    }
    /// <summary>
    /// The invitation labels below are fixed lookups. The Search and SearchSpeech pair follows the
    /// same separate-key pattern as the recipient texts.
    /// </summary>
    public static string LoungeInvitation_Title { get { return UiText.Get("LoungeInvitation.Title"); } }
    public static string LoungeInvitation_Search { get { return UiText.Get("LoungeInvitation.Search"); } }
    public static string LoungeInvitation_Explanation { get { return UiText.Get("LoungeInvitation.Explanation"); } }
    public static string LoungeInvitation_SelectAll { get { return UiText.Get("LoungeInvitation.SelectAll"); } }
    public static string LoungeInvitation_SearchSpeech { get { return UiText.Get("LoungeInvitation.SearchSpeech"); } }
    public static string LoungeInvitation_SendSelected { get { return UiText.Get("LoungeInvitation.SendSelected"); } }
    public static string LoungeInvitation_ChooseOne { get { return UiText.Get("LoungeInvitation.ChooseOne"); } }
    public static string LoungeInvitation_Pending { get { return UiText.Get("LoungeInvitation.Pending"); } }
    public static string LoungeInvitation_NoFriends { get { return UiText.Get("LoungeInvitation.NoFriends"); } }
    public static string LoungeInvitation_ChooseFriends { get { return UiText.Get("LoungeInvitation.ChooseFriends"); } }
    /// <summary>
    /// The LoungeAudit texts are parameterless lookups under their own prefix. This class does not
    /// link them to any audit record.
    /// </summary>
    public static string LoungeAudit_Settings { get { return UiText.Get("LoungeAudit.Settings"); } }
    public static string LoungeAudit_MembershipFee { get { return UiText.Get("LoungeAudit.MembershipFee"); } }
    public static string LoungeAudit_Deputy { get { return UiText.Get("LoungeAudit.Deputy"); } }
    public static string LoungeAudit_Moderator { get { return UiText.Get("LoungeAudit.Moderator"); } }
    public static string LoungeAudit_Mute { get { return UiText.Get("LoungeAudit.Mute"); } }
    public static string LoungeAudit_Ban { get { return UiText.Get("LoungeAudit.Ban"); } }
    public static string LoungeAudit_Unban { get { return UiText.Get("LoungeAudit.Unban"); } }
    public static string LoungeAudit_RemoveMember { get { return UiText.Get("LoungeAudit.RemoveMember"); } }
    public static string LoungeAudit_ClearChat { get { return UiText.Get("LoungeAudit.ClearChat"); } }
}
